// Stand-in for Mozilla.CharDet.UniversalDetector (a port of the Mozilla universal charset
// detector): hands the bytes on to Ude's CharsetDetector.
using Ude;

namespace Mozilla.CharDet
{
	public class UniversalDetector
	{
		private readonly CharsetDetector _detector = new CharsetDetector();
		private bool _ended;

		public void HandleData(byte[] buffer, int length)
		{
			_detector.Feed(buffer, 0, length);
		}

		/// <summary>
		/// Ends the data: the best guess so far becomes the answer.
		/// </summary>
		public void DataEnd()
		{
			_detector.DataEnd();
			_ended = true;
		}

		/// <summary>
		/// Null until the detector is sure, or until the data has ended.
		/// </summary>
		public string DetectedCharsetName
		{
			get { return _ended || _detector.IsDone() ? _detector.Charset : null; }
		}
	}
}
