/*
 * Byte-array search helpers: Compare tests whether needle's bytes sit at a given offset of array,
 * and Find returns the index of needle's first occurrence within a window, or -1.
 */
using System;

namespace IonApi
{
	/// <summary>
	/// A class with static utility methods for byte[] arrays.
	/// </summary>
	internal class ByteArrayUtils
	{
		#region ByteArrayUtils:Static Methods

		/// <summary>
		/// Reads needle.Length bytes of array from startIndex without range checks, so the caller
		/// keeps that span inside array; an empty needle yields true.
		/// </summary>
		public static bool Compare(Byte[] array, Byte[] needle, int startIndex)
		{
			int arrayLength = needle.Length;
			int arrayIndex = 0;
			int bufferIndex = startIndex;
			while (arrayIndex < arrayLength)
			{
				if (array[bufferIndex] != needle[arrayIndex])
					return false;

				arrayIndex++;
				bufferIndex++;
			}
			return true;
		}

		public static int Find(Byte[] array, Byte[] needle, int startIndex, int sourceLength)
		{
			int arrayLength = needle.Length;
			while (sourceLength >= arrayLength)
			{
				int matchNextStartPos = Array.IndexOf(array, needle[0], startIndex, sourceLength - arrayLength + 1);
				if (matchNextStartPos == -1)
					return -1;

				int arrayIndex = 0;
				int bufferIndex = matchNextStartPos;
				while (arrayIndex < arrayLength)
				{
					if (array[bufferIndex] != needle[arrayIndex])
						break;
					arrayIndex++;
					bufferIndex++;
				}

				if (arrayIndex == arrayLength)
					return matchNextStartPos;

				// A failed candidate moves the window just past it: start 0, length 10, candidate
				// at 3 gives start 4, length 6.
				sourceLength -= matchNextStartPos - startIndex + 1;
				startIndex = matchNextStartPos + 1;
			}

			return -1;
		}

		#endregion
	}
}
