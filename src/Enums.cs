/*
 * Declares five option enumerations that carry no behavior of their own, so each value's meaning
 * lies with the code that reads it.
 */
using System.Security.Cryptography;
using Microsoft.Win32;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace WriterManager
{
	public enum ImageSharingMode
	{
		DataURI,
		TemporaryFile
	}

	public enum DockPoint
	{
		/// <summary>
		/// Members take implicit values from zero in order, so the nine grid points are 0 to 8 and
		/// their BoundingBox counterparts 9 to 17, and reordering shifts them.
		/// </summary>
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		TextCenter,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight,
		TopLeftBoundingBox,
		TopCenterBoundingBox,
		TopRightBoundingBox,
		MiddleLeftBoundingBox,
		CenterBoundingBox,
		MiddleRightBoundingBox,
		BottomLeftBoundingBox,
		BottomCenterBoundingBox,
		BottomRightBoundingBox
	}

	public enum WrapType
	{
		None,
		Page,
		Custom
	}

	public enum PopupToolbar
	{
		OnFocus,
		OnNew,
		OnRequest
	}

	public enum DeleteEmptyRegions
	{
		Always,
		OnLostFocus
	}
}
