/*
 * Reads frame counts from multipage images and renders a chosen page as PNG into a MemoryStream,
 * using System.Drawing.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;

namespace BatchPDFCommand.Core
{
	internal class TiffImageSplitter
	{
		public static int GetPageCount(string fileName)
		{
			int retval = -1;
			Stream stream = File.OpenRead(fileName);
			using (Image image = Image.FromStream(stream))
			{
				retval = image.GetFrameCount(FrameDimension.Page);
			}
			return retval;
		}
		
		public static int GetPageCount(Image img)
		{
			return img.GetFrameCount(FrameDimension.Page);
		}

		public static MemoryStream GetTiffImage(string sourceFile, int pageNumber)
		{
			Stream s = File.OpenRead(sourceFile);
			using (Image img = Image.FromStream(s))
			{
				return GetTiffImage(img, pageNumber);
			}
		}
		
		public static MemoryStream GetTiffImage(Image sourceImage, int pageNumber)
		{
			MemoryStream output  = new MemoryStream();
			// The frame is selected with the first frame dimension the image lists, while the
			// count uses the Page dimension.
			Guid objGuid = sourceImage.FrameDimensionsList[0];
			FrameDimension objDimension = new FrameDimension(objGuid);
			int pageCount = GetPageCount(sourceImage);
			// Single-frame images skip selection, so pageNumber is ignored for them. Otherwise
			// pageNumber is the zero-based frame index that SelectActiveFrame expects.
			if (pageCount >1)
			{
				sourceImage.SelectActiveFrame(objDimension, pageNumber);
			}
			// After Save, the stream's position is at its end, so callers must rewind it before
			// reading.
			sourceImage.Save(output, ImageFormat.Png);
			return output;
		}
	}
}
