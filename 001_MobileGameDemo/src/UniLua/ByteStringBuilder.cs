/*
 * Collects byte slices as separately copied chunks and joins them into one string. Each byte
 * becomes the char with the same numeric value, so bytes 0x41 0x42 give "AB", with no multi-byte
 * decoding.
 */
using System;
using System.Collections.Generic;

namespace UniLua
{
	class ByteStringBuilder
	{
		public ByteStringBuilder()
		{
			BufList = new LinkedList<byte[]>();
			TotalLength = 0;
		}

		public override string ToString()
		{
			if(TotalLength <= 0)
			{
				return string.Empty;
			}

			var chs = new char[TotalLength];
			var n = 0;
			var node = BufList.First;
			while(node != null)
			{
				var buf = node.Value;
				int cnt = buf.Length;
				for(int i = 0; i < cnt; i++)
				{
					chs[n++] = (char)buf[i];
				}
				node = node.Next;
			}

			return new string(chs);
		}

		public ByteStringBuilder Append(byte[] bytes, int start, int length)
		{
			byte[] buf = new byte[length];
			// Because the slice is copied, later changes to the caller's array do not alter the
			// result.
			Array.Copy(bytes, start, buf, 0, length);
			BufList.AddLast(buf);

			TotalLength += length;
			return this;
		}

		private LinkedList<byte[]> BufList;
		private int TotalLength;
	}
}
