// Stand-in for Mozilla.CharDet.UniversalDetector (a port of the Mozilla universal charset
// detector): hands the bytes on to Ude's CharsetDetector.
using Ude;

namespace Mozilla.CharDet
{
	public class UniversalDetector
	{
		private readonly CharsetDetector _detector = new CharsetDetector();

		public void HandleData(byte[] buffer, int length)
		{
			_detector.Feed(buffer, 0, length);
		}

		/// <summary>
		/// Null until the detector is sure.
		/// </summary>
		public string DetectedCharsetName
		{
			get { return _detector.IsDone() ? _detector.Charset : null; }
		}
	}
}
