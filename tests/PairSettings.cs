/*
 * Supplies the pair-parameter objects that the RegisterPair tests pass, with every base property
 * preset so that a plain instance gets past the pair-parameter name check. The subclasses add
 * primary-leg flags on top of the same fourteen values.
 */
namespace Taldeto.Oems.WebService.Tests
{
    /// <summary>
    /// Pair parameters as a caller passes them to RegisterPair: an object whose property names are
    /// the pair parameter names.
    /// </summary>
    public class PairSettings
    {
        public string Strategy { get; set; } = "PAIRS";
        public string Version { get; set; } = "1";
        public string Leg1_Concurrency { get; set; } = "1";
        public string Leg2_Concurrency { get; set; } = "2";
        public string Leg1_Executing_Broker { get; set; } = "BRK";
        public string Leg2_Executing_Broker { get; set; } = "BRK";
        public string Leg1_Execution_Style { get; set; } = "PASSIVE";
        public string Leg2_Execution_Style { get; set; } = "LAST_PRICE";
        public string Leg1_Slice_Manual { get; set; } = "10";
        public string Leg2_Slice_Manual { get; set; } = "20";
        public string Leg_Strategy { get; set; } = "RATIO";
        public string Pairs_Ord_Status { get; set; } = "ACTIVE";
        public string Target_Ratio { get; set; } = "1.5";
        public string Target_Spread { get; set; } = "0.1";
    }

    /// <summary>
    /// Marks both legs primary with the same value, a combination that RegisterPair is expected to
    /// refuse.
    /// </summary>
    public class BothLegsPrimary : PairSettings
    {
        public string Leg1_Primary { get; set; } = "true";
        public string Leg2_Primary { get; set; } = "true";
    }

    public class SecondLegPrimary : PairSettings
    {
        /// <summary>
        /// Sets only the second leg's primary flag, and types it as bool rather than string.
        /// </summary>
        public bool Leg2_Primary { get; set; } = true;
    }

}
