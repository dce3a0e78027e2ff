// Stand-in only (no Xamarin.Essentials counterpart): what the phone stand-in gives the platform APIs below,
// the data folder they keep things in, the user's answers to prompts, the lines it prints, the network switch.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class PhoneBridge
    {
        static string dataFolder;

        /// <summary>
        /// JALVIFEN_DATA, else $HOME/.jalvifen, unless set; created when read.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                var folder = dataFolder ?? Environment.GetEnvironmentVariable("JALVIFEN_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".jalvifen");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
            set => dataFolder = value;
        }

        /// <summary>
        /// Asks the user: the text, then the numbered choices; gives the index chosen.
        /// </summary>
        public static Func<string, string[], Task<int>> Ask { get; set; }

        public static Action<string> Show { get; set; } = Console.WriteLine;

        public static bool NetworkOn { get; set; } = true;
    }
}
