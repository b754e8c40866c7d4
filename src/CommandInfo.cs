/*
 * Holds one command's key binding, description, hint text and context. Both constructors start the
 * description and hint as empty strings rather than null.
 */
using SMath.Manager;

namespace WriterManager {
	public class CommandInfo {
		public InputKeys InputKeys { get; set; }
		public string Description { get; set; }
		public string CommandHint { get; set; }
		public CommandContext Context { get; set; }
		public CommandInfo() {
            this.InputKeys = InputKeys.None;
            this.CommandHint = string.Empty;
            this.Description = string.Empty;
            this.Context = CommandContext.Misc;
		}
		public CommandInfo(InputKeys keys) {
            this.InputKeys = keys;
            this.CommandHint = string.Empty;
			this.Description = string.Empty;
		}
	}
}
