/*
 * Rounds a number to a multiple of factor, either up or down.
 */
namespace SyteLix.Math
{
    using System;

    public static class Utility
    {
        #region Methode
        /// <summary>
        /// Rounds up: (10, 4) gives 12, and (12, 4) stays 12. A zero factor throws.
        /// </summary>
        public static Int32 GreaterFactor(Int32 number, Int32 factor)
        {
            Int32 remain;
            Int32 division = Math.DivRem(number, factor, out remain);

            if (remain == 0)
            {
                return number;
            }

           return factor * (division + 1);
        }
        #endregion

        #region Methode
        /// <summary>
        /// Rounds down: (10, 4) gives 8.
        /// </summary>
        public static Int32 LowerFactor(Int32 number, Int32 factor)
        {
            Int32 r;

            Int32 i = Math.DivRem(number, factor, out r);

            if (r == 0)
            {
                return number;
            }

            return factor * i;
        }
        #endregion
    }
}
