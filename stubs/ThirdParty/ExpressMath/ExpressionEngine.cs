// Stand-in for ExpressMath's ExpressionEngine (a commercial math-expression library that cannot
// be had). It keeps the process-wide rounding rule that Global.asax.cs sets from the
// FeeCalculationRoundingRule setting; FeeCalculation rounds fees by it.

namespace ExpressMath
{
    public class ExpressionEngine
    {
        /// <summary>
        /// How a value exactly halfway between two results is rounded.
        /// </summary>
        public enum RoundingTieBreakingRule
        {
            AwayFromZero = 0,
            ToEven = 1,
            TowardZero = 2,
            Up = 3,
            Down = 4
        }

        /// <summary>
        /// The rule fees are rounded by; set once at start-up from the site settings.
        /// </summary>
        public static RoundingTieBreakingRule RoundingRule { get; set; } = RoundingTieBreakingRule.AwayFromZero;
    }
}
