/*
 * Holds a download link, a license link and free-form notes, and hard-wraps each of the three into
 * lines of at most 36 characters when it is constructed, so any later reader gets text that
 * already contains its line breaks.
 */
namespace AllaVel
{
    public class ContentTag
    {
        public string Notes = "";
        public string DownloadURL = "";
        public string LicenseURL = "";

        public ContentTag(string downloadURL, string licenseURL, string notes = "")
        {
            this.Notes = notes;
            this.DownloadURL = downloadURL;
            this.LicenseURL = licenseURL;

            // add new lines if it is too long
            DownloadURL = AddNewLines(DownloadURL, 36);
            LicenseURL = AddNewLines(LicenseURL, 36);
            Notes = AddNewLines(Notes, 36);
        }

        /// <summary>
        /// Cuts the text into consecutive maxLength-character pieces and joins them with "\n", with
        /// no trailing break. For example, an 80-character string with maxLength 36 becomes pieces
        /// of 36, 36 and 8 characters. Words may be split mid-way, and an empty string comes back
        /// empty.
        /// </summary>
        private string AddNewLines(string line, int maxLength)
        {
            System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
            string remaindingString = line;
            string chunk;
            while (remaindingString.Length > maxLength)
            {
                chunk = remaindingString.Substring(0, maxLength);
                lines.Add(chunk);
                remaindingString = remaindingString.Substring(maxLength, remaindingString.Length - maxLength);
            }
            if (remaindingString.Length <= maxLength)
            {
                lines.Add(remaindingString);
            }
            string returnLine = "";
            for (int i = 0; i < lines.Count; i++)
            {
                returnLine += lines[i];
                if (i < lines.Count - 1)
                {
                    returnLine += "\n";
                }
            }
            return returnLine;
        }
    }
}
