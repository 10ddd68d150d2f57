/*
 * Declares paired mappings between a value within a range and a 0-to-1 position.
 */
namespace CommonWPF
{
    public abstract class TickFunction
    {
        public abstract double getScaledValue(double val, double minRange, double maxRange);
        public abstract double getValue(double origin, double minRange, double maxRange);
    }
}
