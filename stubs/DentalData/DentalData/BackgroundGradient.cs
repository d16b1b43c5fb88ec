// Stand-in for the CAD host's background gradient of a scene: the colours from top to bottom and whether it is used.
namespace DentalData;

public class BackgroundGradient
{
    public System.Drawing.Color ColorStart { get; set; }
    public System.Drawing.Color ColorEnd { get; set; }
    public bool m_Enabled;
}
