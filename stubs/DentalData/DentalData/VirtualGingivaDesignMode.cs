// Stand-in for the CAD host's DentalData.VirtualGingivaDesignMode: how the virtual gingiva is designed for a tooth.
namespace DentalData;

public enum VirtualGingivaDesignMode
{
    NotDesignable,
    VirtualGingiva,
    VirtualGingivaAndBaseUpperAndLower,
}
