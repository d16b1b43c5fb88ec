// Stand-in for the CAD host's DentalBaseDotNet.DicomInfo: the header of one DICOM file.
namespace DentalBaseDotNet;

public class DicomInfo
{
    public DicomInfo(string fileName)
    {
        FileName = fileName;
    }

    public string FileName { get; }

    public List<DicomPatient> Patients { get; set; }

    // A DICOM file holds "DICM" after its 128-byte preamble.
    public bool ReadInfo()
    {
        if (!System.IO.File.Exists(FileName))
            return false;
        using var stream = System.IO.File.OpenRead(FileName);
        var header = new byte[132];
        return stream.Read(header, 0, 132) == 132 && System.Text.Encoding.ASCII.GetString(header, 128, 4) == "DICM";
    }
}
