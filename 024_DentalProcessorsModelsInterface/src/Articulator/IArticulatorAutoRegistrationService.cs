using DentalData;
using DentalBaseDotNet;

namespace DentalProcessors.Models.Interface.Articulator;

public interface IArticulatorAutoRegistrationService
{
    bool AutoRegistrationPossible(IJaw jaw);

    /// <summary>
    /// The bool picks the starting matrix: true uses the
    /// ClinicalImageSystem_TransformationMatrixToArticulatorPlane meta data, false uses the library
    /// part's matrix. EstimateParameters bundles the same two values as the last two arguments.
    /// </summary>
    RegistrationResult EstimateTransformationToArticulatorCoordinateSystem(IJaw jaw, Matrix4 transformationToArticulatorPlane, bool useMetaDataMatrixInsteadOfMatrixToWorldOnLibraryPart);


    /// <param name="TransformationToArticulator">initial transformation of the jaw in its coordinate system to the articulator coordinate system</param>
    /// <param name="UseMetaDataMatrixInsteadOfMatrixToWorldOnLibraryPart">
    /// If true the matrix that is used is "ClinicalImageSystem_TransformationMatrixToArticulatorPlane" that defines the transformation from the clinical image system (dicom) to the articulator plane,
    /// which is then assigned to the model that is used for registration.
    /// If false the matrix of the library part of the component part is used as the initial matrix for registration.
    /// </param>
    public record EstimateParameters(Matrix4 TransformationToArticulator, bool UseMetaDataMatrixInsteadOfMatrixToWorldOnLibraryPart);
}
