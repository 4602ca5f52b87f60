// Whether a target can be chosen: indexes Table's highlight arrays (Invalid = 0 is off, and is the default of RuleCalculator's rows).
namespace MIMELIO
{
    public enum TargetValidity
    {
        Invalid = 0,
        Guaranteed = 1,
        Provisional = 2,
        Valid = Guaranteed,
        OK = Guaranteed,
        NotOK = Invalid,
        Failure = Invalid
    }
}
