/*
 * Holds an int and an inclusive range, and checks the range again on every set of Value.
 */
namespace SyteLix.Core
{
    public class ValidatorInteger
    {
        private bool isValid;
        private int minValue;
        private int maxValue;
	    private int value;

        public ValidatorInteger(int minValue , int maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            // IsValid stays false until Value is first set, even if 0 is within the range.
            this.isValid = false;
        }

        public bool IsValid
        {
            get { return this.isValid; }
        }

	    public int Value
	    {
    	    get { return value; }
		    // With a range of 1..10, Value = 10 is valid and 11 is not.
		    set { this.value = value; Validate();}
	    }

        private void Validate()
        {
            if (this.value >= this.minValue && this.value <= this.maxValue)
            {
                this.isValid = true;
                return;
            }
            this.isValid = false;
        }
    }
}
