/*
 * Holds an integer range from InitialStep to FinalStep in steps of Increment and counts the steps
 * it contains.
 */
using System;

namespace DorvaTix.Lab.Plots
{
    public class StepRange
    {
        private int mInitialStep = 0;

        public int InitialStep
        {
            get { return mInitialStep; }
            set { mInitialStep = value; }
        }

        private int mFinalStep = 100;

        public int FinalStep
        {
            get { return mFinalStep; }
            set { mFinalStep = value; }
        }

        private int mIncrement = 1;

        public int Increment
        {
            get { return mIncrement; }
            set
            {
                // Rejecting zero keeps StepCount from dividing by zero.
                if (value == 0)
                {
                    throw new ArgumentException("Increment cannot be zero.");
                }
                mIncrement = value;
            }
        }

        internal int StepCount
        {
            get
            {
                // Integer division truncates: 0 to 100 by 3 gives 1+33 = 34, 100 to 0 by -10 gives
                // 11, and 10 to 0 by 1 gives max(-9, 0) = 0.
                return Math.Max(1 + (mFinalStep - mInitialStep) / mIncrement, 0);
            }
        }
    }
}
