/*
 * Times one load of a fixed rich-text sample into a new WriterArea and shows the results in a
 * message box. A single Stopwatch starts just before SetWriterData and is never stopped or reset,
 * so both reported times are cumulative from that start. Each percentage compares the elapsed time
 * with a baseline of 1 ms.
 */
using SMath.Manager;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

namespace WriterManager.Tests
{
    public static class TestPerformances
    {
        #region Public methods

        public static void TestSerialization(SessionProfile sessionProfile)
        {
            // Started once, before SetWriterData, and left running to the end of the method.
            Stopwatch chrono = new Stopwatch();
            StringBuilder sb = new StringBuilder();
            Int32 iterationsCount = 1000;
            // At 1, the divisor of the percentage can't be zero. A 250 ms run gives 100*(250-1)/1
            // = 24900, which is printed as +24900%.
            Int64 oldTime = 1;
            Int64 newTime = 1;
            WriterArea writerArea = new WriterArea(sessionProfile);
            // The serialization context is set up before any data is loaded.
            writerArea.SerializationContext.Multiline = true;
            writerArea.SerializationContext.IndentOffset = 0;
            // An Arial 20 pt outer span wraps eight div lines of Times New Roman 24 pt text made
            // of many combining-mark sequences.
            String richText = @"<span style=""font-family: 'Arial'; font-size: 20pt; font-weight: normal; font-style: normal; text-decoration: underline line-through overline; color: Black; background-color: Transparent; text-align: left; line-height: 115%""><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> ù ú û ũ ū u̅ ŭ u̇ ü ủ ů ű ǔ u̍ u̎ ȕ</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> u̐ ȗ u̒ u̓ u̔ u̕ u̖ u̗ u̘ u̙ u̚ ư u̜ u̝ u̞ u̟</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> u̠ u̡ u̢ ụ ṳ u̥ u̦ u̧ ų u̩ u̪ u̫ u̬ ṷ u̮ u̯</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> ṵ u̱ u̲ u̳ u̴ u̵ u̶ u̷ u̸ u̹ u̺ u̻ u̼ u̽ u̾ u̿</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> ù ú u͂ u̓ ǘ uͅ u͆ u͇ u͈ u͉ u͊ u͋ u͌ u͍ u͎ u͏</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> u͐ u͑ u͒ u͓ u͔ u͕ u͖ u͗ u͘ u͙ u͚ u͛ u͜o u͝o u͞o u͟o</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> u͠o u͡o u͢o uͣ uͤ uͥ uͦ uͧ uͨ uͩ uͪ uͫ uͬ uͭ uͮ uͯ</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> u̅̈</span></span></span></div></span>";
            chrono.Start();
            writerArea.SetWriterData(richText);
            // The time is read straight after the load, so it covers SetWriterData alone.
            newTime = chrono.ElapsedMilliseconds;
            // The percentage uses integer arithmetic. iterationsCount is only printed here; nothing
            // loops.
            sb.AppendLine(String.Format("New serialization (v1) over {0} attempts: {1} ms ({2:+0.#;-#.#}%)", iterationsCount, chrono.ElapsedMilliseconds, 100 * (newTime - oldTime) / oldTime));

            sb.AppendLine();
            sb.AppendLine("---");

            // Nothing but string appends runs after the read above, so this figure is that time
            // plus the append work.
            newTime = chrono.ElapsedMilliseconds;
            sb.AppendLine(String.Format("New de-serialization (2) over {0} attempts: {1} ms ({2:+0.#;-#.#}%)", iterationsCount, chrono.ElapsedMilliseconds, 100 * (newTime - oldTime) / oldTime));

            // The dialog is modal and blocks until the user closes it.
            MessageBox.Show(sb.ToString());
        }

        #endregion
    }
}
