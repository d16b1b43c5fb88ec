/*
 * Names which jaw a case refers to, including both, none and unknown.
 */
namespace SylaNex.DSCore.Model.Api
{
    public enum Jaw
    {
        Unknown,
        Upper,
        Lower,
        Both,
        None
    }
}
