/*
 * Details of a library shown next to its preview: system, type and subtype names, the supplier
 * logo and link, and whether several suppliers exist. Four part groups follow: component,
 * scanbody, lab analog and screw. Each group has a Has… flag, a supplier name, a part name, a part
 * number, a supplier link and a comment.
 */
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface ILibraryInfoViewModel : IViewModelWithModel, ILibraryPreviewViewModel
{

    bool HasNoPartInfos { get; }
    string ComponentSystemName { get; }
    string TypeName { get; }
    string SubtypeName { get; }

    System.Uri SupplierLink { get; }
    string SupplierLogo { get; }
    bool HasMultipleSuppliers { get;  }

    /// <summary>
    /// The component group is the only one that also exposes translation keys for its name, part
    /// number and comment headers.
    /// </summary>
    bool HasComponentPartInfo { get; }
    string ComponentNameHeaderKey { get; }
    string ComponentSupplierName { get; }
    string ComponentName { get;  }
    string ComponentPartNumberHeaderKey { get; }
    string ComponentPartNumber { get; }
    System.Uri ComponentSupplierLink { get; }
    string ComponentCommentHeaderKey { get; }
    string ComponentComment { get;  }

    bool HasScanbodyPartInfo { get; }
    string ScanbodySupplierName { get;  }
    string ScanbodyName { get;  }
    string ScanbodyPartNumber { get;  }
    System.Uri ScanbodySupplierLink { get;  }
    string ScanbodyComment { get;  }

    bool HasLabAnalogPartInfo { get;  }
    string LabAnalogSupplierName { get;  }
    string LabAnalogName { get;  }
    string LabAnalogPartNumber { get; }
    System.Uri LabAnalogSupplierLink { get; }
    string LabAnalogComment { get; }

    bool HasScrewPartInfo { get; }
    string ScrewSupplierName { get; }
    string ScrewName { get; }
    string ScrewPartNumber { get; }
    System.Uri ScrewSupplierLink { get; }
    string ScrewComment { get; }
}
