namespace RenmeRia.Tools
{
    using global::System;
    using global::System.IO;
    using global::System.Text;
    using global::System.Collections.Generic;
    using global::System.Collections;

	/// <summary>
	/// Compares alphanumeric strings where numbers are sorted in
	/// their numerical order.
	/// </summary>
    public class AlphanumComparer : IComparer<String>, IComparer
    {
        /// <summary>
        /// Character type
        /// </summary>
        private enum ChunkType
        {
            /// <summary>
            /// Alphabetic character type
            /// </summary>
            Alphanumeric,

            /// <summary>
            /// Numerical character type
            /// </summary>
            Numeric
        }

        /// <summary>
        /// Determines if a character belongs with in the chunk.
        /// </summary>
        /// <param name="ch">
        /// The character to test
        /// </param>
        /// <param name="otherCh">
        /// The character in the chunk
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if the character is in the chunck.
        /// </returns>
        private bool InChunk(char ch, char otherCh)
        {
            // Chunk type is decided by the first character of the chunk, and non-digits of any
            // kind form one text chunk.
            ChunkType type = ChunkType.Alphanumeric;

            if (char.IsDigit(otherCh))
            {
                type = ChunkType.Numeric;
            }

            if ((type == ChunkType.Alphanumeric && char.IsDigit(ch))
                || (type == ChunkType.Numeric && !char.IsDigit(ch)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares x to y
        /// </summary>
        /// <param name="x">
        /// Object a
        /// </param>
        /// <param name="y">
        /// Object b
        /// </param>
        /// <returns>
        /// Returns an int; 0 if a equals b, greater than if a greater than b and less than if b greater than a.
        /// </returns>
		public int Compare(object x, object y)
        {
            String s1 = x as string;
            String s2 = y as string;

            // A null or non-string on either side compares equal, so such items are unordered
            // rather than rejected.
            if (s1 == null || s2 == null)
            {
                return 0;
            }

            int thisMarker = 0;
            int thatMarker = 0;

            while ((thisMarker < s1.Length) || (thatMarker < s2.Length))
            {
                // A string that is a chunk-wise prefix of the other sorts first, so "a1" comes
                // before "a1b".
                if (thisMarker >= s1.Length)
                {
                    return -1;
                }
                else if (thatMarker >= s2.Length)
                {
                    return 1;
                }
                char thisCh = s1[thisMarker];
                char thatCh = s2[thatMarker];

                StringBuilder thisChunk = new StringBuilder();
                StringBuilder thatChunk = new StringBuilder();

                // Collects the longest run of digits or non-digits; "file10b" splits into "file",
                // "10", "b".
                while ((thisMarker < s1.Length) && (thisChunk.Length == 0 || InChunk(thisCh, thisChunk[0])))
                {
                    thisChunk.Append(thisCh);
                    thisMarker++;

                    if (thisMarker < s1.Length)
                    {
                        thisCh = s1[thisMarker];
                    }
                }

                while ((thatMarker < s2.Length) && (thatChunk.Length == 0 || InChunk(thatCh, thatChunk[0])))
                {
                    thatChunk.Append(thatCh);
                    thatMarker++;

                    if (thatMarker < s2.Length)
                    {
                        thatCh = s2[thatMarker];
                    }
                }

                int result = 0;
                // If both chunks contain numeric characters, sort them numerically
                long thisNumericChunkL;
                long thatNumericChunkL;
                // Numbers over Int64 range fail to parse and fall back to ordinal comparison of
                // the digit text, so "9" sorts after a 20-digit run.
                if (char.IsDigit(thisChunk[0]) && char.IsDigit(thatChunk[0]) && Int64.TryParse(thisChunk.ToString(), out thisNumericChunkL) && Int64.TryParse(thatChunk.ToString(), out thatNumericChunkL))
                {
                    // "007" and "7" compare equal here, so strings differing only in leading zeros
                    // may return 0.
                    if (thisNumericChunkL < thatNumericChunkL)
                    {
                        result = -1;
                    }

                    if (thisNumericChunkL > thatNumericChunkL)
                    {
                        result = 1;
                    }
                } 
                else 
                {
                    // Ordinal comparison is case-sensitive, so "B" sorts before "a".
                    result = string.CompareOrdinal(thisChunk.ToString(), thatChunk.ToString());
                }

                if (result != 0)
                {
                    return result;
                }
            }

            return 0;
        }

		/// <summary>
		/// Compares x to y
		/// </summary>
		/// <param name="x">
		/// x
		/// </param>
		/// <param name="y">
		/// y
		/// </param>
		/// <returns>
		/// Returns an int; 0 if x equals y, greater than if x greater than y and less than if y greater than x.
		/// </returns>
		public int Compare(string x, string y)
		{
			// Cast to object selects the object overload rather than recursing into this one.
			return this.Compare((object)x, (object)y);
		}
    }
}
