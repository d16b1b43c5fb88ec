// Stand-in for the CAD host's DentalNesting.MaterialBlockSlot: one slot of a multi-slot blank holder.
namespace DentalNesting
{
    public class MaterialBlockSlot
    {
        public string ID { get; set; }

        public string DisplayIDLongTranslation { get; set; }
        public string HolderName { get; set; }
    }
}
