// Stand-in for the CAD host's DentalBaseDotNet.RetVal.
namespace DentalBaseDotNet;

public enum RetVal
{
    NOT_INITIALIZED,
    OK,
    STATUS_OK,
    UNKNOWN_ERROR,
    ERR_PARAMETER,
    ERR_USER_BREAK,
    USER_BREAK,
    ok,
    kInvalidArguments,
    Partly,
    OperationCancelled,
    InvalidInputData,
    USER_CANCELED,
    INVALID_INPUT_COULD_NOT_GET_PRESET_NAME,
    ERROR,
    Success,
    noGingivaFound,
    ToothInitializationExceptionOccured,
    SUCCESS,
    RETVAL_ERR_CANT_INIT_MESH,
    NoError,
    CODE_BUSY,
    CANCEL,
    Cancel,
    InvalidCall,
    NothingFound,
    Unsuccessful,
    Unchanged,
}
