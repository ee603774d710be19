/*
 * Splits a packed integer at a bit position: the bits above baseVal become the returned value and
 * the bits below it become the out value, each converted to the requested enum or numeric type.
 */
using System;

namespace ProtectorNet.ByteTools
{
    internal static class ByteHelpers
    {
        internal static V1T ExtractShiftedValues<V1T, V2T>(uint inputVal, int baseVal, out V2T outVal2)
        {
            uint left = (inputVal >> baseVal);
            // The low part is the input minus its high part shifted back into place, so 0x1234
            // with baseVal 8 gives left 0x12 and right 0x34.
            uint right = (uint)(inputVal - ((inputVal >> baseVal) << baseVal));

            if (typeof(V2T).IsEnum)
                outVal2 = (V2T)Enum.ToObject(typeof(V2T), right);
            else
                outVal2 = (V2T)System.Convert.ChangeType(right, typeof(V2T));

            if (typeof(V1T).IsEnum)
                return (V1T)Enum.ToObject(typeof(V1T), left);
            else
                return (V1T)System.Convert.ChangeType(left, typeof(V1T));
        }

        internal static V1T ExtractShiftedValues<V1T, V2T>(int inputVal, int baseVal, out V2T outVal2)
        {
            int left = inputVal >> baseVal;
            // The shift is arithmetic for negative input, so -1 with baseVal 4 gives left -1 and
            // right 15.
            int right = inputVal - ((inputVal >> baseVal) << baseVal);

            if (typeof(V2T).IsEnum)
                outVal2 = (V2T)Enum.ToObject(typeof(V2T), right);
            else
                outVal2 = (V2T)System.Convert.ChangeType(right, typeof(V2T));


            if (typeof(V1T).IsEnum)
                return (V1T)Enum.ToObject(typeof(V1T), left);
            else
                return (V1T)System.Convert.ChangeType(left, typeof(V1T));
        }
    }
}
