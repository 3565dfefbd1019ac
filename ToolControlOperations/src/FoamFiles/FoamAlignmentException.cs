/*
 * Carries what is needed to show a failed group alignment: a scaled drawer bitmap, the parsed foam
 * file, the failing mask window and the items of that group.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ToolControlOperations.FoamFiles
{
	public class FoamAlignmentException : Exception
	{
		public Bitmap DrawerImage { get; }
		public ParsedFoamFile FoamFile { get; }
		public List<FoamFileItem> FailedItems { get; }
		public Rectangle ErrorBoundary { get; }

		public FoamAlignmentException(Bitmap drawerImage, ParsedFoamFile foamFile, Rectangle errorBoundary, List<FoamFileItem> failedGroup)
		{
			DrawerImage = drawerImage;
			FoamFile = foamFile;
			ErrorBoundary = errorBoundary;
			FailedItems = failedGroup;
		}
	}
}
