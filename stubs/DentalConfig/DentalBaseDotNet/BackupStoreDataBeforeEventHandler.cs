// Stand-in for the CAD host's DentalBaseDotNet.BackupStoreDataBeforeEventHandler, raised before a viewer object stores a backup step.
namespace DentalBaseDotNet;

public delegate void BackupStoreDataBeforeEventHandler(ViewerObject viewerObject, ref bool cancel, ref bool forbidMatrix4BackupOnly);
