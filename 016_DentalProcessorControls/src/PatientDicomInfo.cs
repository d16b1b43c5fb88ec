/*
 * Holds a study name, series name, numeric series ID and image string as one mutable record; the
 * constructor sets all four properties, each backed by its own private field.
 */
namespace DentalProcessorControls
{
    public class PatientDicomInfo
    {
        private string _studyName;
        private string _seriesName;
        private int _seriesID;

        private string _seriesImages;

        /// <summary>
        /// No argument is checked, so null strings are stored as given and any seriesID, including
        /// zero or negative, is accepted.
        /// </summary>
        public PatientDicomInfo(string study, string series, int seriesID, string seriesImages)
        {
            Study = study;
            Series = series;
            SeriesID = seriesID;
            SeriesImages = seriesImages;
        }
        public string Study { get => _studyName; set => _studyName = value; }

        public string Series { get => _seriesName; set => _seriesName = value; }

        public int SeriesID { get => _seriesID; set => _seriesID = value; }

        public string SeriesImages { get => _seriesImages; set => _seriesImages = value; }
    }
}
