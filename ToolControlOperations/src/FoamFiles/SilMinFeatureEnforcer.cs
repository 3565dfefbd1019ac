using System;

namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// Widens features too thin for the cameras to see reliably.
	/// </summary>
	public static class SilMinFeatureEnforcer
	{
		/// <summary>
		/// Every run of filled pixels shorter than minSize, first along the rows and then along the
		/// columns, is grown about its centre to minSize, within the silhouette window. Changes the
		/// silhouette in place.
		/// </summary>
		public static void ExpandSilFeaturesToMinSize(SilData sil, int minSize)
		{
			var matrix = SilToMatrix.SilRunCodesToMatrix(sil);
			// Rows: step 1 along a line, lines sil.Width apart.
			ExpandRuns(matrix, sil.Height, sil.Width, 1, sil.Width, minSize);
			// Columns: step sil.Width along a line, lines 1 apart.
			ExpandRuns(matrix, sil.Width, sil.Height, sil.Width, 1, minSize);
			sil.RunCodes = SilToMatrix.MatrixToSilRunCodes(matrix, sil.Width, sil.Height);
		}

		private static void ExpandRuns(int[] matrix, int lineCount, int lineLength, int step, int lineStride, int minSize)
		{
			var line = new int[lineLength];
			for (var l = 0; l < lineCount; l++)
			{
				var start = l * lineStride;
				for (var i = 0; i < lineLength; i++)
				{
					line[i] = matrix[start + i * step];
				}

				var runStart = -1;
				for (var i = 0; i <= lineLength; i++)
				{
					var filled = i < lineLength && line[i] != 0;
					if (filled && runStart < 0)
					{
						runStart = i;
					}
					else if (!filled && runStart >= 0)
					{
						var runLength = i - runStart;
						if (runLength < minSize)
						{
							// Grown equally on both sides, then pushed back inside the line.
							var newStart = runStart - (minSize - runLength) / 2;
							newStart = Math.Max(0, Math.Min(newStart, lineLength - minSize));
							var newEnd = Math.Min(lineLength, newStart + minSize);
							for (var j = Math.Max(0, newStart); j < newEnd; j++)
							{
								matrix[start + j * step] = SilToMatrix.MATRIX_FILL_VALUE;
							}
						}
						runStart = -1;
					}
				}
			}
		}
	}
}
