/*
 * Checks once, at construction, whether a string is a dotted quad: exactly four parts, each of
 * which parses as an int from 0 to 255.
 */
using System;

namespace SyteLix.Core
{
    public class ValidatorIPAddress
    {
        private bool isValid;
        private string ipAddress;

        public ValidatorIPAddress(string ipAddress)
        {
            this.ipAddress = ipAddress;
            this.isValid = false;
            Validate();
        }

        public bool IsValid
        {
            get { return this.isValid; }
        }

        private void Validate()
        {
            isValid = false;
            string[] splits = ipAddress.Split('.');
            if (splits.Length != 4)
            {
                isValid = false;
                return;
            }

            int test;
            for (int ii = 0; ii < 4; ii++)
            {
                if (!int.TryParse(splits[ii], out test))
                {
                    isValid = false;
                    return;
                }
                if (test < 0 || test > 255)
                {
                    isValid = false;
                    return;
                }
            }
            isValid = true;
        }
    }
}
