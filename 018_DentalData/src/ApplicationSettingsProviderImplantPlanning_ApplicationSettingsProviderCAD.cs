/*
 * Declares a settings provider deriving from ApplicationSettingsProviderCAD, adding only an empty
 * parameterless constructor.
 */
namespace DentalData
{

    public partial class ApplicationSettingsProviderImplantPlanning_ApplicationSettingsProviderCAD
        : ApplicationSettingsProviderCAD
    {            
        /// <summary>
        /// With an empty body, construction runs only the base class's parameterless constructor.
        /// </summary>
        public ApplicationSettingsProviderImplantPlanning_ApplicationSettingsProviderCAD()   
        { }
    }
}
