using System;

namespace ProtectorNet.CommServer
{
	public static class DirectorHelpers
	{
		public static Byte[] ToByteArray(this String data)
		{ 
			// Null and empty both give an empty array.
			if(String.IsNullOrEmpty(data))
			{
				//It's passed back to the caller, don't return null.
				return new byte[0];
			}

			Byte[] result = new Byte[data.Length];
			for(int index = 0; index < data.Length; index++)
			{
				// Keeps only the low byte of each char. For example, 'A' (65) gives 65, and chars
				// above 255 lose their high byte.
				result[index] = (byte)data[index];
			}
            
			return result;
		}
	}
}
