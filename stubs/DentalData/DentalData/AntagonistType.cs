// Stand-in for the CAD host's DentalData.AntagonistType.
namespace DentalData;

public enum AntagonistType
{
    None,
    LowerJawAntagonist,
    UpperJawAntagonist,
    Invalid,
    TemporaryCrown,
}
