using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace BatchPDFCommand.Core
{
	[Serializable]
	public class SellanexException : Exception
	{
		public SellanexException()
			: base()
		{
		}

		public SellanexException(String message)
			: base(message)
		{
		}

		public SellanexException(String message, params object[] args)
			: base(String.Format(CultureInfo.CurrentCulture, message, args))
		{
		}

		public SellanexException(String message, Exception innerException)
			: base(message, innerException)
		{
		}

		#if !NETCore
		public SellanexException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endif
	}
}
