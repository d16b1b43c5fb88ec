// Stand-in for the CAD host's translation service interface (DentalConfig.ITranslationProvider).
namespace DentalConfig
{
    public interface ITranslationProvider
    {
        void Load(string fileName);

        string StringFormat(string keyword, params object[] args);

        string this[string keyword] { get; }

        bool TryTranslate(string keyword, ref string text);

        string GetBestTranslationOrLast(params string[] keywords);

        // Sets the text of a keyword (e.g. a description made at run time).
        void SetTranslationKeyword(string keyword, string text);

        // Keywords the host's provider also has as properties: their texts.
        string MergePartsSLMParameterConflictForbiddenByConstructionParam => this[nameof(MergePartsSLMParameterConflictForbiddenByConstructionParam)];
        string FeatureDescriptionImplantTypeSubstructureScan => this[nameof(FeatureDescriptionImplantTypeSubstructureScan)];
    }
}
