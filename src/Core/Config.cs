namespace VELSAZO.Editor.Core
{
    public class Config
    {
        private const string FileName = "config.json";

        public static Config Instance { get; } = JsonStore.Load<Config>(FileName);

        /// <summary>
        /// The last folder an export was saved to.
        /// </summary>
        public string SavePath { get; set; }

        /// <summary>
        /// Folder of the imported clips' thumbnails, one subfolder a clip.
        /// </summary>
        public string Video { get; set; } = JsonStore.PathOf("Video");

        public string Screenshot { get; set; } = JsonStore.PathOf("Screenshot");

        public string Version { get; set; } = "1.0.0";

        /// <summary>
        /// Timeline pixels per second.
        /// </summary>
        public double Swidth { get; set; } = 1;

        /// <summary>
        /// The sign-in server; by default the stand-in on this machine.
        /// </summary>
        public string LoginUrl { get; set; } = "http://localhost:5290/";

        public static void Save()
        {
            JsonStore.Save(FileName, Instance);
        }
    }
}
