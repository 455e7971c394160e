/*
 * Watches a game log file, turns each newly written line into counters, on-screen lists and files,
 * and saves a screenshot when the configured avatar or team loots, crafts or finds a deposit. The
 * constructor stores the window in AppWindow and loads settings from the ini file. The Start
 * button checks that the log exists and starts a FileSystemWatcher, whose Changed events call
 * Readlastline on a worker thread. Each new line goes through FilterString, which sends it to the
 * importance box, drops it, passes skill gains to Gainskill or echoes it, and then through
 * FindMatch, which updates the follow and loot totals. All state lives in static fields, mostly in
 * the nested class g, and each UI update goes through Dispatcher.Invoke.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Reflection;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using ScreenShotDemo;

namespace LogAnalyzer
{

    public partial class MainWindow : Window
    {

        /// <summary>
        /// Set in the constructor before ReadIniFile runs. The static helpers reach the window's
        /// controls only through this reference, so they depend on the window having been built
        /// first.
        /// </summary>
        public static MainWindow AppWindow;

        /// <summary>
        /// The one watcher on the log file. FileLogWatch creates it when needed and sets it back to
        /// null on stop, so each start builds a fresh instance with exactly one Changed and one
        /// Error handler.
        /// </summary>
        private static FileSystemWatcher fileSystemWatcher;

        /// <summary>
        /// Maps a skill name to its value. SortandShowSkills clears and refills it from SkillClass
        /// on every call, so it never holds values between redraws.
        /// </summary>
        public static SortedList<string, double> sortedskilllist = new SortedList<string, double>();
        /*
        * Global variables section
        */
        public class g
        {
            /*
            * Global variables that holds different settings, collect info and does a lot of <duh> stuff </duh>.. 
            */
            public static string myavatar;
            /// <summary>
            /// Set from ini line [2], and on Start from its text box if that is not empty.
            /// FindMatch treats a line containing it as a team event, but an avatar match takes
            /// precedence for naming.
            /// </summary>
            public static string teamname;
            /// <summary>
            /// Base folder for the ini file, the skills and follow output files and the per-run
            /// screenshot folder. Every path is built by plain string concatenation, so this value
            /// must end with a backslash.
            /// </summary>
            public static string rootpath = @"C:\LogAnalyzer\";
            /// <summary>
            /// Milliseconds that ScreenShot sleeps before capturing. The sleep blocks whichever
            /// thread is processing log lines at the time.
            /// </summary>
            public const int delayms = 1200;
            /// <summary>
            /// Number of loot, craft or deposit lines seen for the avatar or team since the program
            /// started. It is shown in textbox_amount and is not reset by Stop.
            /// </summary>
            public static int swirls = 0;
            /// <summary>
            /// Running sum of whole-PED amounts from those lines, each rounded before it is added.
            /// OutFollowShare divides it by totalfollowvalue.
            /// </summary>
            public static int totalpedvalue = 0;
            /// <summary>
            /// File name and folder of the watched log, split from the path on ini line [4].
            /// FileLogWatch, MonitorFile and Readlastline join them again with a backslash.
            /// </summary>
            public static string logfile;
            public static string logpath;
            /// <summary>
            /// Per-run folder for screenshots, the swirl list and the error log. RedirectSavePath
            /// sets it at the end of each Start click, and it is null until then.
            /// </summary>
            public static string savepath;
            /// <summary>
            /// Name that matched the last avatar or team line. ScreenShot uses it in file names
            /// after replacing its non-letters.
            /// </summary>
            public static string teamorava;
            /// <summary>
            /// Lives in savepath. GenerateLastSwirls keeps the newest matching line at the top of
            /// it.
            /// </summary>
            public static string outswirlfile = "Loganalyzer_Globals.txt";
            /// <summary>
            /// Lives in rootpath and is rewritten by SkillsToFile on every 20th skill update.
            /// </summary>
            public static string outskillsfile = "Skillsoutfile.txt";
            /// <summary>
            /// Lives in rootpath. The constructor deletes it, and FollowToFile rewrites it after
            /// each followed line.
            /// </summary>
            public static string outfollowfile = "Followoutfile.txt";
            public static string inisettingsfile = "loganalyzer.ini";
            /// <summary>
            /// Time the window was constructed, with spaces, slashes and colons turned into dashes.
            /// It names the screenshot folder, so every Start in the same session shares one
            /// folder.
            /// </summary>
            public static string loganalyzertimestring;
            /// <summary>
            /// Last raw line read, before filtering. Readlastline skips a line that is equal to it.
            /// </summary>
            public static string lastline;
            /// <summary>
            /// Byte offset in the log where the next read begins. It is set to the file length when
            /// watching starts and to the end of the data read after each read.
            /// </summary>
            public static long readposition = 0;
            /// <summary>
            /// Text whose presence marks a line as a followed event. When it is empty, follow mode
            /// matches nothing.
            /// </summary>
            public static string followcopystring = "";
            /// <summary>
            /// Counts lines containing the follow text, including lines the keyword filter later
            /// blanks. It is shown in FollowLabel.
            /// </summary>
            public static int followcounter = 0;
            /// <summary>
            /// Whole-PED sum of the values found in followed lines. It feeds the follow box, the
            /// follow file and the share percentage.
            /// </summary>
            public static int totalfollowvalue = 0;
            /// <summary>
            /// When true, Start feeds one fixed sample line through FilterString and FindMatch
            /// instead of watching the log.
            /// </summary>
            public static bool debugmode = false;
            /// <summary>
            /// Counts SortandShowSkills calls since the skills file was last written. When it
            /// reaches 20 the file is written, and SkillsToFile resets it to 0.
            /// </summary>
            public static int skillswritten = 0;
        }


        /// <summary>
        /// The names that Gainskill's fallback search looks for; the longest one found wins.
        /// </summary>
        public static string[] skillnamn = new string[] {
			"Agility", "Health", "Intelligence", "Psyche", "Stamina", "Strength",
			"Beauty Sense", "Body Sculpting", "Face Sculpting", "Hair Stylist", "Plastic Surgery", "Quality Sense",
			"Aim", "Clubs", "Combat Reflexes", "Combat Sense", "Commando", "Handgun", "Heavy Melee Weapons", "Heavy Weapons", "Inflict Melee Damage", "Inflict Ranged Damage", "Kill Strike", "Light Melee Weapons", "Longblades", "Marksmanship", "Martial Arts", "Melee Combat", "Melee Damage Assessment", "Power Fist", "Ranged Damage Assessment", "Rifle", "Shortblades", "Support Weapon Systems", "Weapons Handling", "Whip", "Wounding",
			"Armor Technology", "Attachments Technology", "BLP Weaponry Technology", "Blueprint Comprehension", "Carpentry", "Enhancer Technology", "Equipment Methodology", "Explosive Projectile Weaponry Technology", "Gauss Weaponry Technology", "Industrialist", "Laser Weaponry Technology", "Machinery", "Manufacture Armor", "Manufacture Attachments", "Manufacture Electronic Equipment", "Manufacture Enhancers", "Manufacture Mechanical Equipment", "Manufacture Metal Equipment", "Manufacture Methodology", "Manufacture Tools", "Manufacture Vehicle", "Manufacture Weapons", "Material Extraction Methodology", "Particle Beamer Technology", "Plasma Weaponry Technology", "Spacecraft Engineering", "Spacecraft Weaponry", "Texture Engineering", "Tier Upgrading", "Tools Technology", "Vehicle Repairing", "Vehicle Technology", "Weapon Technology", "Wood Carving", "Wood Processing",
			"Avoidance", "Dispense Decoy", "Dodge", "Evade",
			"Color Matching", "Coloring", "Coloring Methodology", "Fashion Design", "Glamor", "Make Textile", "Material Comprehension", "Surface Composition", "Tailoring", "Texture Pattern Matching",
			"Alertness", "Athletics", "Bravado", "Coolness", "Courage", "Dexterity", "Intuition", "Perception", "Quickness", "Serendipity",
			"Butchering", "Mentor", "Probing", "Reaping", "Reclaiming", "Salvaging", "Scan Animal", "Scan Human", "Scan Mutant", "Scan Robot", "Scan Technology", "Scavenging", "Scourging", "Skinning",
			"Anatomy", "Diagnosis", "Doctor", "First Aid", "Medical Therapy", "Medicine", "Treatment",
			"Bioregenesis", "Concentration", "Cryogenics", "Electrokinesis", "Ethereal Soul Language", "Force Merge", "Jamming", "Mindforce Harmony", "Power Catalyst", "Pyrokinesis", "Sweat Gatherer", "Telepathy", "Translocation",
			"Archaeological Lore", "Artefact Preservation", "Drilling", "Drilling Expertise", "Extraction", "Geology", "Ground Assessment", "Metallurgy", "Miner", "Mineral Sense", "Mining", "Precision Artefact Extraction", "Prospecting", "Resource Gathering", "Surveying", "Treasure Sense",
			"Analysis", "Animal Lore", "Animal Taming", "Biology", "Botany", "Computer", "Deep Space Knowledge", "Electronics", "Engineering", "Genetics", "Mechanics", "Robotology", "Scientist", "Spacecraft Pilot", "Spacecraft Systems", "Xenobiology", "Zoology", "Promoter Rating", "Reputation"
        };

        /// <summary>
        /// FilterString blanks any line containing one of these as a substring. Such a line is not
        /// echoed and not checked for skill gains, and FindMatch then receives an empty string that
        /// matches neither the follow text nor a name.
        /// </summary>
        public static string[] keywords = new string[] {
            "You healed",
            "You inflicted",
            "The target",
            "The attack",
            "Damage deflected",
            "You Evaded",
            "You Dodged",
            "You took",
            "[#calytrade]",
            "[Rookie]",
            "Equip Effect: Life Steal",
            "Received Effect Over Time",
            "points of critical damage",
            "armor piercing damage"
        };


        /// <summary>
        /// FilterString hands any line containing one of these to Gainskill instead of echoing it.
        /// Matching is by substring, so an entry also matches any longer phrase that contains it.
        /// </summary>
        public static string[] gained = new string[] {
            "You have gained",
            "You gained",
            "Your Health",
            "Your Agility",
            "Your Intelligence",
            "Your Psyche",
            "Your Strength",
            "Your Stamina"
        };

        /// <summary>
        /// FilterString copies any line containing one of these to the importance box and keeps it
        /// out of the main output. This check runs before the keyword filter, so such a line is
        /// shown even if a keyword then blanks it.
        /// </summary>
        public static string[] importance = new string[] {
            "is the first colonist to reach",
            "has reached tier",
            "has found a rare item",
            "A record has been added to the Hall of Fame ALL TIME HIGH",
        };

        /// <summary>
        /// Puts a line in front of the swirl file in savepath, so the file lists matching lines
        /// newest first. The whole file is read, the new line plus a newline is placed before it,
        /// and the result is written from offset 0. The new text is always longer than the old, so
        /// it covers the old content completely.
        /// </summary>
        public static void GenerateLastSwirls(string findstring)
        {
            // OpenOrCreate keeps any existing content so it can be read back below. A new or empty
            // file simply ends up holding the one line.
            FileStream targetfile = new FileStream(g.savepath + g.outswirlfile, FileMode.OpenOrCreate);
            string copystring = findstring + "\n";
            //Read file to string and add the findstring at beginning of the file
            StreamReader OurStreamReader = new StreamReader(targetfile);
            string strresult = OurStreamReader.ReadToEnd();
            copystring += strresult;
            
            // Encoding.ASCII writes every non-ASCII character as '?', while the reader above
            // decoded the old content as UTF-8.
            byte[] stringmessage = Encoding.ASCII.GetBytes(copystring);
            // Reading left the position at the end of the file. Seeking back to 0 makes the write
            // start over the old content instead of appending after it.
            targetfile.Seek(0, SeekOrigin.Begin);
            targetfile.Write(stringmessage, 0, stringmessage.Length);
            targetfile.Close();

        }

        /// <summary>
        /// Copies the skill box's plain text to path + filename and restarts the 20-update count.
        /// It reads a WPF document, so it has to run on the UI thread, and SortandShowSkills calls
        /// it through the dispatcher.
        /// </summary>
        public static void SkillsToFile(string path, string filename)
        {
            string rtbText = new TextRange(MainWindow.AppWindow.Skillbox.Document.ContentStart,
            MainWindow.AppWindow.Skillbox.Document.ContentEnd).Text;
            File.WriteAllText(path + filename, rtbText);
            g.skillswritten = 0;
        }

        /// <summary>
        /// Rewrites the whole follow file each time: a header naming the follow text, every line in
        /// the follow box, then the follow total. Like SkillsToFile it reads the box's document, so
        /// OutFollowbox calls it through the dispatcher.
        /// </summary>
        public static void FollowToFile(string path, string filename)
        {
            string rtbText = new TextRange(MainWindow.AppWindow.FollowBox.Document.ContentStart,
            MainWindow.AppWindow.FollowBox.Document.ContentEnd).Text;
            StringBuilder basestr = new StringBuilder();
            // Example: with the follow text "Team A" and a total of 37, the file starts with
            // "Following: (Team A)" and ends with "Follow value: 37 PED".
            basestr.AppendLine("Following: (" + g.followcopystring + ")");
            basestr.Append(rtbText);
            basestr.AppendLine("Follow value: " + g.totalfollowvalue + " PED");

            File.WriteAllText(path + filename, basestr.ToString());
        }

        /// <summary>
        /// Saves a PNG of the active window. The file name is built from the current time, the
        /// matched avatar or team, the whole-PED amount and the activity text. Capture errors are
        /// written to the error log and do not propagate to the caller.
        /// </summary>
        public static void ScreenShot(string path, string pedvalue, string whatactivity)
        {
            DateTime date1 = DateTime.Now;

            ScreenCapture cap = new ScreenCapture();
            // Each non-letter becomes an underscore. For example, "My Avatar 2" becomes
            // "My_Avatar__", with the space and the digit each replaced.
            string activityString = Regex.Replace(g.teamorava, @"[^a-zA-Z]", "_");

            // The date text follows the current culture. Spaces, slashes and colons become dashes,
            // so a time shown as "dd/MM/yyyy HH:mm:ss" comes out as "dd-MM-yyyy-HH-mm-ss".
            string filename = date1.ToString().Replace(" ", "-").Replace("/", "-").Replace(":", "-");

            // Sleeps g.delayms (1200 ms) on the calling thread. When called from FindMatch during
            // a read, the remaining new lines wait until the capture is done.
            Thread.Sleep(g.delayms);

            try
            {
                // Example name: "<time>_My_Avatar_12ped__Big_Rock_.png". The activity part keeps
                // the underscores that FindMatch made from the brackets in the log text.
                cap.CaptureActiveWindowToFile(path + filename + "_" + activityString + "_" + pedvalue + "ped_" + whatactivity + ".png", System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }

        }

        public MainWindow()
        {
            InitializeComponent();

            AppWindow = this;
            // The follow box and follow text start empty here. ReadIniFile may then fill both from
            // ini line [3].
            AppWindow.FollowTextBox.Text = "";
            g.followcopystring = "";
            ReadIniFile();
            // The animation is loaded now but stays hidden until the Start button shows it.
            StartGifAnim();
            AppWindow.animatedgif.Visibility = Visibility.Hidden;
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The title gets the file version of the executing assembly, read from its file on
            // disk.
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            AppWindow.Title += " v" + fileVersionInfo.FileVersion;

            // Taken once per run, so RedirectSavePath builds the same folder name on every Start
            // of this session.
            g.loganalyzertimestring = DateTime.Now.ToString().Replace(" ", "-").Replace("/", "-").Replace(":", "-");
            /* Radera followfilen innan vi startar här /\ */
            if (File.Exists(g.rootpath + g.outfollowfile))
            {
                // Removes a follow file left from an earlier run before FollowToFile writes
                // anything to it.
                File.Delete(g.rootpath + g.outfollowfile);
            }
        }

        public static void RedirectSavePath()
        {
            // With the default root this gives C:\LogAnalyzer\<time string>\. The trailing
            // backslash lets file names be appended directly.
            string newsavepath = g.rootpath + g.loganalyzertimestring + @"\";
            g.savepath = newsavepath;
            try
            {
                /* Skapa directoryn som vi ska skjuta bilderna i */
                Directory.CreateDirectory(g.savepath);
                // CreateDirectory returns without error when the folder already exists, so
                // repeated Start clicks reach this message each time.
                Outbuf("Save directory is now: " + g.savepath);
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }
        }

        public static void ReadIniFile()
        {
            // Without this file no settings are read, and the branch below disables both buttons.
            if (File.Exists(g.rootpath + g.inisettingsfile))
            {
                string[] sfileText = File.ReadAllLines(g.rootpath + g.inisettingsfile);
                Outbuf("Reading settings from inifile, " + sfileText.Length + " lines");

                foreach (string sLine in sfileText)
                {
                    // Substring(3) drops the three-character tag and keeps the rest unchanged, so
                    // "[1] Name" yields " Name" with a leading space. A later line with the same
                    // tag overrides an earlier one, and lines without a tag are ignored.
                    if (sLine.StartsWith("[1]"))
                    {
                        Outbuf("[1] setting avatarname.. (" + sLine.Substring(3) + ")");
                        g.myavatar = sLine.Substring(3);
                        AppWindow.AvatarNameTextbox.Text = sLine.Substring(3);
                    }
                    if (sLine.StartsWith("[2]"))
                    {
                        Outbuf("[2] setting teamname.. (" + sLine.Substring(3) + ")");
                        g.teamname = sLine.Substring(3);
                        AppWindow.TeamNameTextbox.Text = sLine.Substring(3);
                    }
                    if (sLine.StartsWith("[3]"))
                    {
                        Outbuf("[3] setting followstring.. (" + sLine.Substring(3) + ")");
                        g.followcopystring = sLine.Substring(3);
                        AppWindow.FollowTextBox.Text = sLine.Substring(3);
                    }
                    if (sLine.StartsWith("[4]"))
                    {
                        // Example: "[4]C:\Logs\chat.log" gives logfile "chat.log" and logpath
                        // "C:\Logs", without a trailing backslash. Later code adds that backslash
                        // back when joining the two.
                        g.logfile = Path.GetFileName(sLine.Substring(3));
                        g.logpath = Path.GetDirectoryName(sLine.Substring(3));
                        Outbuf("[4] setting logpath.. (" + g.logpath + ") and logfile: (" + g.logfile + ")");
                    }
                }
            }
            else
            {
                // Without an ini file the Start button reads "Correct" and both buttons are
                // disabled, so monitoring cannot begin in this session.
                Outbuf("No inifile was found, please correct this and start over");
                ChangeButtonState("Correct", false, false);
            }
        }

        public static void FileLogWatch(bool status)
        {
            // Created lazily, so a stop call that arrives with no watcher still has an object to
            // dispose.
            if (fileSystemWatcher == null)
            {
                fileSystemWatcher = new FileSystemWatcher();
            }

            // A start request while events are already enabled does nothing, so handlers are never
            // attached twice to the same watcher.
            if (status && !fileSystemWatcher.EnableRaisingEvents)
            {
                // Path and Filter together limit events to the one log file, and NotifyFilter
                // limits them to last-write changes.
                fileSystemWatcher.Path = g.logpath;
                fileSystemWatcher.Filter = g.logfile;
                fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
                // The watcher raises this on a thread-pool thread, not the UI thread. That is why
                // every method Readlastline reaches updates controls through Dispatcher.Invoke.
                fileSystemWatcher.Changed += (object sender, FileSystemEventArgs e) =>
                {
                    Readlastline(g.logpath, g.logfile);
                };
                // An error, such as a buffer overflow when many changes arrive at once, is only
                // reported in the output. readposition is untouched, so the next Changed event
                // still reads every line written since the last read.
                fileSystemWatcher.Error += (object sender, ErrorEventArgs e) =>
                {
                    Outbuf("The FileSystemWatcher has detected an error");
                };
                fileSystemWatcher.IncludeSubdirectories = false;
                // Lines already in the log are skipped; Readlastline reads on from its end.
                g.readposition = new FileInfo(g.logpath + "\\" + g.logfile).Length;
                fileSystemWatcher.EnableRaisingEvents = true;
                // Sets a 64 KB event buffer. It is applied after events are already enabled.
                fileSystemWatcher.InternalBufferSize = 65536;
            }
            if (!status)
            {
                Outbuf("Trying to stop the watchdog");
                // Stopping disables events, disposes the watcher and nulls the field, so the next
                // start attaches fresh handlers to a new instance.
                fileSystemWatcher.EnableRaisingEvents = false;
                fileSystemWatcher.Dispose();
                fileSystemWatcher.EndInit();
                Outbuf("The status of the eventhandler is: " + fileSystemWatcher.EnableRaisingEvents);
                // Dropping the reference here is what lets the start branch create and configure a
                // new watcher next time.
                fileSystemWatcher = null;
            }
        }

        public static void Errorlog(string errormessage)
        {
            // Lives in savepath. Before RedirectSavePath has run, savepath is null, and the
            // concatenation gives a bare file name resolved against the working directory.
            FileStream targetfile = new FileStream(g.savepath + "LogAnalyzer.Error.log", FileMode.OpenOrCreate);
            byte[] stringmessage = Encoding.ASCII.GetBytes(errormessage);
            // Seeking to the end turns OpenOrCreate into an append. The message is written as-is
            // with no separator added, and is encoded as ASCII.
            targetfile.Seek(0, SeekOrigin.End);
            targetfile.Write(stringmessage, 0, stringmessage.Length);
            targetfile.Close();
        }

        private void Startbuttonclicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the main output box for the new session. The totals and counters in g are
                // kept.
                AppWindow.Ricchie.Document.Blocks.Clear();
                // The follow text is taken from the box on every Start, so it replaces any value
                // from ini line [3].
                g.followcopystring = AppWindow.FollowTextBox.Text;
                AppWindow.animatedgif.Visibility = Visibility.Visible;
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }
            


            // Debug mode skips MonitorFile entirely, and the buttons and inputs stay as they are.
            if (g.debugmode)
            {
                Outbuf("Debug mode activated...");
                // Traced: FilterString turns "[System] []" into "-" and finds "You have gained".
                // Gainskill then reads 0.0389, finds "Quickness" in the fallback list and adds
                // 0.0389 to that property.
                string lastlinecopy = "2019-12-21 12:42:04 [System] [] You have gained 0.0389 Quickness";
                string filteredstring = FilterString(lastlinecopy);
                FindMatch(filteredstring);
            }

            if (!g.debugmode)
            {
                // MonitorFile starts the watcher only if logpath\logfile exists, and reports the
                // result.
                bool started = MonitorFile();
                if (started)
                {
                    // A non-empty box replaces the name from the ini file. An empty box leaves the
                    // ini value in place, which may itself be unset.
                    if (AppWindow.AvatarNameTextbox.Text.Length > 0)
                    {
                        g.myavatar = AppWindow.AvatarNameTextbox.Text;
                        Outbuf("Monitoring avatar: " + g.myavatar);
                    }
                    if (AppWindow.TeamNameTextbox.Text.Length > 0)
                    {
                        g.teamname = AppWindow.TeamNameTextbox.Text;
                        Outbuf("Monitoring team: " + g.teamname);
                    }
                    // The inputs stay locked while monitoring. Stop_Click unlocks them again.
                    AppWindow.AvatarNameTextbox.IsEnabled = false;
                    AppWindow.TeamNameTextbox.IsEnabled = false;
                    AppWindow.FollowTextBox.IsEnabled = false;
                    
                }
                if (!started)
                {
                    // Outbuf writes all its arguments as one line.
                    Outbuf("File doesnt exist: ", "(", g.logfile, ")");
                    ChangeButtonState("Start", true, false);
                    AppWindow.TeamNameTextbox.IsEnabled = true;
                    AppWindow.AvatarNameTextbox.IsEnabled = true;
                    AppWindow.FollowTextBox.IsEnabled = true;
                }
            }
            // Runs whether or not the watcher started, so the save folder is set and created on
            // every click. It runs after the watcher is enabled, so any line handled before this
            // call sees the earlier savepath, which is null on the first click.
            RedirectSavePath();
        }

        public void StartGifAnim()
        {
            BitmapImage gifimage = new BitmapImage();
            gifimage.BeginInit();
            // The pack URI loads patching.gif from the application's own resources rather than
            // from disk.
            gifimage.UriSource = new Uri("pack://application:,,,/patching.gif");
            gifimage.EndInit();
            animatedgif.Source = gifimage;
        }

        public static void ChangeButtonState(string startbuttonstate, bool startbuttontogglestate, bool stopbuttontogglestate)
        {
            // Sets the Start button's caption and enabled state and the Stop button's enabled
            // state together. It touches controls directly, and its callers here all run on the UI
            // thread.
            AppWindow.Activated.Content = startbuttonstate;
            AppWindow.Activated.IsEnabled = startbuttontogglestate;
            AppWindow.Stop.IsEnabled = stopbuttontogglestate;
        }

        /// <summary>
        /// Handles one filtered line in two independent ways, and a line can satisfy both. If it
        /// contains the follow text, its PED amounts go to the follow total and the follow box. If
        /// it names the avatar or team and reports loot, a craft or a deposit, it counts a swirl,
        /// adds to the own total, takes a screenshot and prepends the line to the swirl file.
        /// </summary>
        public static void FindMatch(string findstring)
        {
            string startToLootText = "with a value of";
            string startToLootItems = "constructed an item";
            string foundResource = "found a deposit";
            // The value patterns capture lazily between the phrase and " PED". For example, "a
            // value of 12.34 PED" captures "12.34".
            string lootvalueregex = @"a value of (.*?) PED";
            string constrvalueregex = @"worth (.*?) PED";
            // The parentheses in these two patterns are regex groups, not literal brackets. Group
            // 1 therefore captures everything between the phrases, including any brackets that
            // appear in the log text.
            string activitynameregex = @"killed a creature ((.*?)) with a value";
            string activitynameregexcraft = @"constructed an item ((.*?)) worth";

            // Contains with an empty string is true for every line, so the length test is what
            // keeps an empty follow text from matching everything.
            if (findstring.Contains(g.followcopystring) && g.followcopystring.Length != 0)
            {
                // Both amounts start at 0 and stay 0 when their pattern finds nothing.
                int foundintmined = 0; int foundintworthy = 0;
                /* Sökt regex i vår meddelanderad och sparat som value i match */
                Match matchlootvalue = Regex.Match(findstring, lootvalueregex);
                Match matchconstrvalue = Regex.Match(findstring, constrvalueregex);

                //Sparat som value i string
                string minedvalue = matchlootvalue.Groups[1].Value;
                string constrvalue = matchconstrvalue.Groups[1].Value;

                if (minedvalue.Length != 0)
                {
                    // The regex captures the text between "a value of" and "PED". It is read as a
                    // number with the invariant culture and rounded to whole PED; text that is not
                    // a number counts as 0. If both patterns match, both amounts are added to the
                    // followed player's total.
                    double.TryParse(minedvalue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out double minedamount);
                    // Convert.ToInt32 rounds halves to even, so 12.5 becomes 12 and 13.5 becomes
                    // 14.
                    foundintmined = Convert.ToInt32(minedamount);
                }
                else foundintmined = 0;

                if (constrvalue.Length != 0)
                {
                    double.TryParse(constrvalue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out double constramount);
                    foundintworthy = Convert.ToInt32(constramount);
                }
                else foundintworthy = 0;

                // Example: a followed line with "a value of 12.34 PED" adds 12. If it also says
                // "worth 3.6 PED", it adds 12 + 4 = 16.
                g.totalfollowvalue += foundintmined + foundintworthy;

                // Updates the follow total box, appends the line, rewrites the follow file and
                // refreshes the share percentage.
                OutFollowbox(findstring);
            }

            // The null-or-empty test comes first, so an unset name neither matches every line nor
            // makes Contains throw on null.
            bool avatarfound = !string.IsNullOrEmpty(g.myavatar) && findstring.Contains(g.myavatar);
            bool teamfound = !string.IsNullOrEmpty(g.teamname) && findstring.Contains(g.teamname);

            if (avatarfound || teamfound)
            {
                // When both names match, the avatar name is used for the output and the screenshot
                // name.
                if (avatarfound)
                {
                    g.teamorava = g.myavatar;
                }
                else
                {
                    g.teamorava = g.teamname;
                }

                // Any one phrase is enough. A line whose value patterns both fail still counts as
                // a swirl, with an amount of 0.
                if (findstring.Contains(startToLootText) || findstring.Contains(startToLootItems) || findstring.Contains(foundResource))
                {
                    int foundintlooting = 0; int foundintcraftworthy = 0;
                    Outbuf("Swirled (" + g.teamorava + ")");
                    // The swirl is counted before the amounts are read, so a line with unreadable
                    // values still raises the count.
                    g.swirls += 1;
                    Match matchlootvalue = Regex.Match(findstring, lootvalueregex);
                    Match matchconstrvalue = Regex.Match(findstring, constrvalueregex);
                    Match matchactivity = Regex.Match(findstring, activitynameregex);
                    Match matchactivitycraft = Regex.Match(findstring, activitynameregexcraft);


                    // Example: "killed a creature (Big Rock) with a value" captures "(Big Rock)",
                    // which becomes "_Big_Rock_". When a pattern does not match, its group is
                    // empty.
                    string activitystring = Regex.Replace(matchactivity.Groups[1].Value, @"[^a-zA-Z]", "_");
                    string craftactivitystring = Regex.Replace(matchactivitycraft.Groups[1].Value, @"[^a-zA-Z]", "_");
                    // The longer of the kill and craft texts is used. When neither pattern
                    // matches, the activity part of the file name stays empty.
                    if (craftactivitystring.Length > activitystring.Length)
                    {
                        activitystring = craftactivitystring;
                    }
                    Outbuf("Activity: " + activitystring);

                    //Sparat som value i string
                    string minedvalue = matchlootvalue.Groups[1].Value;
                    string constrvalue = matchconstrvalue.Groups[1].Value;

                    // The amounts are read as in the follow step above.
                    if (minedvalue.Length != 0)
                    {
                        double.TryParse(minedvalue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out double lootamount);
                        foundintlooting = Convert.ToInt32(lootamount);
                    }
                    else foundintlooting = 0;

                    if (constrvalue.Length != 0)
                    {
                        double.TryParse(constrvalue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out double craftamount);
                        foundintcraftworthy = Convert.ToInt32(craftamount);
                    }
                    else foundintcraftworthy = 0;

                    // Example: a line with "a value of 7.5 PED" and no "worth" adds 8, because 7.5
                    // rounds to the even 8.
                    g.totalpedvalue += foundintlooting + foundintcraftworthy;
                    Outbuf("Lootvalue: " + (foundintlooting + foundintcraftworthy) + " PED (of total: " + g.totalpedvalue + "PED ) in [" + g.swirls + "] swirls");
                    // The screenshot uses this line's amount, not the running total. The call
                    // blocks for g.delayms before capturing.
                    ScreenShot(g.savepath, (foundintlooting + foundintcraftworthy).ToString(), activitystring);
                    try
                    {
                        // The totals are static fields, but the text boxes belong to the UI
                        // thread, so they are set through the dispatcher. Invoke waits until the
                        // update is done.
                        AppWindow.Dispatcher.Invoke(() =>
                        {
                            AppWindow.textbox_value.Text = g.totalpedvalue.ToString();
                            AppWindow.textbox_amount.Text = g.swirls.ToString();
                        });
                    }
                    catch (Exception errormessage)
                    {
                        Errorlog(errormessage.ToString());
                    }
                    // Written last, after the screenshot, into the current savepath.
                    GenerateLastSwirls(findstring);
                }
            }
        }

        /// <summary>
        /// Runs on the watcher's thread each time the log's last-write time changes. It reads every
        /// line added since the previous read and processes each in turn.
        /// </summary>
        public static void Readlastline(string Path, string File)
        {
            // FileShare.ReadWrite lets the log be opened while another program still holds it open
            // for writing.
            FileStream fileStream = new FileStream(Path + "\\" + File,
                                                 FileMode.Open,
                                                 FileAccess.Read,
                                                 FileShare.ReadWrite);
            // Lines are decoded as UTF-8.
            StreamReader streamReader = new StreamReader(fileStream, Encoding.UTF8);
            // Reading starts where the previous read ended. A file that got shorter was started
            // anew, so it is read from the beginning.
            if (g.readposition > streamReader.BaseStream.Length)
            {
                g.readposition = 0;
            }
            // Skips everything up to readposition, so only bytes added since the previous read are
            // processed.
            streamReader.BaseStream.Seek(g.readposition, SeekOrigin.Begin);
            string logline = "";
            // If the file has not grown since the last read, the loop body never runs.
            while (!streamReader.EndOfStream)
            {
                 logline = streamReader.ReadLine();

                // A line equal to the one before it is skipped.
                if (!logline.Equals(g.lastline))
                {
                    // FilterString returns an empty string for keyword lines, so FindMatch then
                    // matches nothing for them.
                    string filteredstring = FilterString(logline);
                    FindMatch(filteredstring);
                }
                // The raw line, not the filtered one, is what the next line is compared with. At
                // start lastline is null, and no line equals null.
                g.lastline = logline;
            }
            // After reading to the end of the stream, the underlying position is the end of the
            // data read, which is where the next call resumes.
            g.readposition = streamReader.BaseStream.Position;
            // Disposing the reader also closes the file stream it wraps.
            streamReader.Dispose();
        }

       
        /// <summary>
        /// Cleans one raw line and routes it. Lines with an importance phrase go to the importance
        /// box, keyword lines are blanked, and skill-gain lines go to Gainskill. Any other
        /// non-empty line is echoed to the main output. The cleaned line, or an empty string for a
        /// keyword line, is returned for FindMatch.
        /// </summary>
        public static string FilterString(string lastlinecopy)
        {
            // Any routing match sets this to false. Only a line that matched none of the three
            // lists is echoed.
            bool proceed = true;

            // Example: "<time> [System] [] You have gained 0.5 Aim" becomes "<time> - You have
            // gained 0.5 Aim".
            string cutglobals = lastlinecopy.Replace("[Globals] []", "-").Replace("[System] []", "-");

            // Only these three XML entities are decoded. &amp; is done last, so "&amp;apos;"
            // becomes "&apos;" and is not decoded a second time.
            cutglobals = cutglobals.Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&amp;", "&");
                
            /* Follow mode! */
            if (cutglobals.Contains(g.followcopystring) && g.followcopystring.Length != 0)
            {
                try
                {
                    // Counts every line containing the follow text, including lines the keyword
                    // loop below blanks. Only the label changes here, and FindMatch does the rest.
                    g.followcounter += 1;
                    // The label belongs to the UI thread, and this method runs on the watcher's
                    // thread, so the update goes through the dispatcher.
                    AppWindow.FollowBox.Dispatcher.Invoke(() =>
                    {
                        AppWindow.FollowLabel.Content = "Follow (" + g.followcounter + "):";
                    });
                }
                catch (Exception errormessage)
                {
                    Errorlog(errormessage.ToString());
                }
            }
            foreach (string value in importance)
            {
                // ImportanceOut is called once per matching phrase, so a line containing two
                // phrases is shown twice.
                if (cutglobals.Contains(value))
                {
                    ImportanceOut(cutglobals);
                    proceed = false;
                }
            }

            //Filtrerar ut och skriver inte viktig information i logbufferten!
            foreach (string keyword in keywords)
            {
                if (cutglobals.Contains(keyword))
                {
                    // Blanking here keeps the gain loop below from matching and makes the return
                    // value empty.
                    cutglobals = "";
                    proceed = false;
                }
            }

            /* Kolla nu igenom stringen för att se om vi ökat någonting i vår avatar */
            foreach (string skill in gained)
            {
                // This loop runs on the possibly blanked text, so keyword lines never reach
                // Gainskill. A line containing more than one of the phrases is passed once per
                // phrase.
                if (cutglobals.Contains(skill))
                {
                    Gainskill(cutglobals);
                    proceed = false;
                }
            }

            // Empty text, including a blanked line, is not echoed.
            if (proceed)
            {
                if (cutglobals.Length != 0)
                {
                    Outbuf(cutglobals);
                }
            }

            // Importance and skill-gain lines are returned unchanged, so FindMatch still checks
            // them for the follow text and the names.
            return cutglobals;
        }


        public static void Gainskill(string lastlinecopy)
        {
            // Matches an optional sign, then either digits with a fractional part or plain digits.
            // For example, it finds "0.0389" or "12".
            string pattern = @"[-+]?([0-9]*\.[0-9]+|[0-9]+)";
            // Lazy capture between "experience in your " and " skill". For example, "experience in
            // your Rifle skill" gives "Rifle".
            string skillnameregex = @"experience in your (.*?) skill";
            // "default" is the not-found marker that the later steps test against.
            string skillname = "default";
            double sVal = 0;
            string snippet = "";

            try
            {
                // Starting at the first "You" keeps the timestamp's digits out of the number
                // match. With no "You" in the line, IndexOf gives -1 and Substring throws. The
                // error is logged, and the empty snippet leaves sVal at 0.
                snippet = lastlinecopy.Substring(lastlinecopy.IndexOf("You"));
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }

            // Only the first number after "You" is taken. A line with a number before the amount
            // would use that earlier number instead.
            Match valuematch = Regex.Match(snippet, pattern);
            if (valuematch.Success)
            {
                try
                {
                    // Parsed with the invariant culture, so "." is always the decimal point
                    // whatever the system settings are.
                    sVal = double.Parse(valuematch.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception errormessage)
                {
                    Errorlog(errormessage.ToString());
                }
                
            }

            // Matched on the whole line, not on the snippet. The captured text must equal a case
            // label exactly for any property to change.
            Match skillnamematch = Regex.Match(lastlinecopy, skillnameregex);
            if (skillnamematch.Success)
            {
                skillname = skillnamematch.Groups[1].Value;
            }

            // The list is searched only when the regex gave no name.
            if (skillname == "default")
            {
                // The longest listed name that appears anywhere in the snippet wins, so a line with
                // "Drilling Expertise" is not credited to "Drilling", which it also contains.
                foreach (string value in skillnamn)
                {
                    if (snippet.Contains(value) && (skillname == "default" || value.Length > skillname.Length))
                    {
                        skillname = value;
                    }
                }
            }

            // Nothing is added when the amount is 0 or no name was found. A negative amount passes
            // this test and is subtracted.
            if (sVal != 0 && skillname != "default")
            {
                // The properties are static, so reflection writes them with a null target.
                Type t = typeof(SkillClass);
                double curvalue;
                PropertyInfo pi;

                // Each case reads the property's current value and writes back current + sVal by
                // reflection. The property name is the label with spaces turned into underscores.
                // A name without a case, including a regex capture spelled or cased differently,
                // falls through to default.
                switch (skillname)
                {
                    case "Agility": curvalue = SkillClass.Agility;
                        pi = t.GetProperty("Agility"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Beauty Sense":
                        curvalue = SkillClass.Beauty_Sense;
                        pi = t.GetProperty("Beauty_Sense"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Intelligence":
                        curvalue = SkillClass.Intelligence;
                        pi = t.GetProperty("Intelligence"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Psyche":
                        curvalue = SkillClass.Psyche;
                        pi = t.GetProperty("Psyche"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Health":
                        curvalue = SkillClass.Health;
                        pi = t.GetProperty("Health"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Stamina":
                        curvalue = SkillClass.Stamina;
                        pi = t.GetProperty("Stamina"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Strength":
                        curvalue = SkillClass.Strength;
                        pi = t.GetProperty("Strength"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Body Sculpting":
                        curvalue = SkillClass.Body_Sculpting;
                        pi = t.GetProperty("Body_Sculpting"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Face Sculpting":
                        curvalue = SkillClass.Face_Sculpting;
                        pi = t.GetProperty("Face_Sculpting"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Hair Stylist":
                        curvalue = SkillClass.Hair_Stylist;
                        pi = t.GetProperty("Hair_Stylist"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Plastic Surgery":
                        curvalue = SkillClass.Plastic_Surgery;
                        pi = t.GetProperty("Plastic_Surgery"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Quality Sense":
                        curvalue = SkillClass.Quality_Sense;
                        pi = t.GetProperty("Quality_Sense"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Aim":
                        curvalue = SkillClass.Aim;
                        pi = t.GetProperty("Aim"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Clubs":
                        curvalue = SkillClass.Clubs;
                        pi = t.GetProperty("Clubs"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Combat Reflexes":
                        curvalue = SkillClass.Combat_Reflexes;
                        pi = t.GetProperty("Combat_Reflexes"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Combat Sense":
                        curvalue = SkillClass.Combat_Sense;
                        pi = t.GetProperty("Combat_Sense"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Commando":
                        curvalue = SkillClass.Commando;
                        pi = t.GetProperty("Commando"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Handgun":
                        curvalue = SkillClass.Handgun;
                        pi = t.GetProperty("Handgun"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Heavy Melee Weapons":
                        curvalue = SkillClass.Heavy_Melee_Weapons;
                        pi = t.GetProperty("Heavy_Melee_Weapons"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Heavy Weapons":
                        curvalue = SkillClass.Heavy_Weapons;
                        pi = t.GetProperty("Heavy_Weapons"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Inflict Melee Damage":
                        curvalue = SkillClass.Inflict_Melee_Damage;
                        pi = t.GetProperty("Inflict_Melee_Damage"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Inflict Ranged Damage":
                        curvalue = SkillClass.Inflict_Ranged_Damage;
                        pi = t.GetProperty("Inflict_Ranged_Damage"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Kill Strike":
                        curvalue = SkillClass.Kill_Strike;
                        pi = t.GetProperty("Kill_Strike"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Light Melee Weapons":
                        curvalue = SkillClass.Light_Melee_Weapons;
                        pi = t.GetProperty("Light_Melee_Weapons"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Longblades":
                        curvalue = SkillClass.Longblades;
                        pi = t.GetProperty("Longblades"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Marksmanship":
                        curvalue = SkillClass.Marksmanship;
                        pi = t.GetProperty("Marksmanship"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Martial Arts":
                        curvalue = SkillClass.Martial_Arts;
                        pi = t.GetProperty("Martial_Arts"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Melee Combat":
                        curvalue = SkillClass.Melee_Combat;
                        pi = t.GetProperty("Melee_Combat"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Melee Damage Assessment":
                        curvalue = SkillClass.Melee_Damage_Assessment;
                        pi = t.GetProperty("Melee_Damage_Assessment"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    // This label maps to the property PowerFist rather than to a name with an
                    // underscore.
                    case "Power Fist":
                        curvalue = SkillClass.PowerFist;
                        pi = t.GetProperty("PowerFist"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Ranged Damage Assessment":
                        curvalue = SkillClass.Ranged_Damage_Assessment;
                        pi = t.GetProperty("Ranged_Damage_Assessment"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Rifle":
                        curvalue = SkillClass.Rifle;
                        pi = t.GetProperty("Rifle"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Shortblades":
                        curvalue = SkillClass.Shortblades;
                        pi = t.GetProperty("Shortblades"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Support Weapon Systems":
                        curvalue = SkillClass.Support_Weapon_Systems;
                        pi = t.GetProperty("Support_Weapon_Systems"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Weapons Handling":
                        curvalue = SkillClass.Weapons_Handling;
                        pi = t.GetProperty("Weapons_Handling"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Whip":
                        curvalue = SkillClass.Whip;
                        pi = t.GetProperty("Whip"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Wounding":
                        curvalue = SkillClass.Wounding;
                        pi = t.GetProperty("Wounding"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Armor Technology":
                        curvalue = SkillClass.Armor_Technology;
                        pi = t.GetProperty("Armor_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Attachments Technology":
                        curvalue = SkillClass.Attachments_Technology;
                        pi = t.GetProperty("Attachments_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "BLP Weaponry Technology":
                        curvalue = SkillClass.BLP_Weaponry_Technology;
                        pi = t.GetProperty("BLP_Weaponry_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Blueprint Comprehension":
                        curvalue = SkillClass.Blueprint_Comprehension;
                        pi = t.GetProperty("Blueprint_Comprehension"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Carpentry":
                        curvalue = SkillClass.Carpentry;
                        pi = t.GetProperty("Carpentry"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Enhancer Technology":
                        curvalue = SkillClass.Enhancer_Technology;
                        pi = t.GetProperty("Enhancer_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Equipment Methodology":
                        curvalue = SkillClass.Equipment_Methodology;
                        pi = t.GetProperty("Equipment_Methodology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Explosive Projectile Weaponry Technology":
                        curvalue = SkillClass.Explosive_Projectile_Weaponry_Technology;
                        pi = t.GetProperty("Explosive_Projectile_Weaponry_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Gauss Weaponry Technology":
                        curvalue = SkillClass.Gauss_Weaponry_Technology;
                        pi = t.GetProperty("Gauss_Weaponry_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Industrialist":
                        curvalue = SkillClass.Industrialist;
                        pi = t.GetProperty("Industrialist"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Laser Weaponry Technology":
                        curvalue = SkillClass.Laser_Weaponry_Technology;
                        pi = t.GetProperty("Laser_Weaponry_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Machinery":
                        curvalue = SkillClass.Machinery;
                        pi = t.GetProperty("Machinery"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Manufacture Armor":
                        curvalue = SkillClass.Manufacture_Armor;
                        pi = t.GetProperty("Manufacture_Armor"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Manufacture Attachments":
                        curvalue = SkillClass.Manufacture_Attachments;
                        pi = t.GetProperty("Manufacture_Attachments"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Manufacture Electronic Equipment":
                        curvalue = SkillClass.Manufacture_Electronic_Equipment;
                        pi = t.GetProperty("Manufacture_Electronic_Equipment"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Manufacture Enhancers":
                        curvalue = SkillClass.Manufacture_Enhancers;
                        pi = t.GetProperty("Manufacture_Enhancers"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Manufacture Mechanical Equipment":
                        curvalue = SkillClass.Manufacture_Mechanical_Equipment;
                        pi = t.GetProperty("Manufacture_Mechanical_Equipment"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Manufacture Metal Equipment":
                        curvalue = SkillClass.Manufacture_Metal_Equipment;
                        pi = t.GetProperty("Manufacture_Metal_Equipment"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Manufacture Methodology":
                        curvalue = SkillClass.Manufacture_Methodology;
                        pi = t.GetProperty("Manufacture_Methodology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Manufacture Tools":
                        curvalue = SkillClass.Manufacture_Tools;
                        pi = t.GetProperty("Manufacture_Tools"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Manufacture Vehicle":
                        curvalue = SkillClass.Manufacture_Vehicle;
                        pi = t.GetProperty("Manufacture_Vehicle"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Manufacture Weapons":
                        curvalue = SkillClass.Manufacture_Weapons;
                        pi = t.GetProperty("Manufacture_Weapons"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Material Extraction Methodology":
                        curvalue = SkillClass.Material_Extraction_Methodology;
                        pi = t.GetProperty("Material_Extraction_Methodology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Particle Beamer Technology":
                        curvalue = SkillClass.Particle_Beamer_Technology;
                        pi = t.GetProperty("Particle_Beamer_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Plasma Weaponry Technology":
                        curvalue = SkillClass.Plasma_Weaponry_Technology;
                        pi = t.GetProperty("Plasma_Weaponry_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Spacecraft Engineering":
                        curvalue = SkillClass.Spacecraft_Engineering;
                        pi = t.GetProperty("Spacecraft_Engineering"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Spacecraft Weaponry":
                        curvalue = SkillClass.Spacecraft_Weaponry;
                        pi = t.GetProperty("Spacecraft_Weaponry"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Texture Engineering":
                        curvalue = SkillClass.Texture_Engineering;
                        pi = t.GetProperty("Texture_Engineering"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Tier Upgrading":
                        curvalue = SkillClass.Tier_Upgrading;
                        pi = t.GetProperty("Tier_Upgrading"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Tools Technology":
                        curvalue = SkillClass.Tools_Technology;
                        pi = t.GetProperty("Tools_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Vehicle Repairing":
                        curvalue = SkillClass.Vehicle_Repairing;
                        pi = t.GetProperty("Vehicle_Repairing"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Vehicle Technology":
                        curvalue = SkillClass.Vehicle_Technology;
                        pi = t.GetProperty("Vehicle_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Weapon Technology":
                        curvalue = SkillClass.Weapon_Technology;
                        pi = t.GetProperty("Weapon_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Wood Carving":
                        curvalue = SkillClass.Wood_Carving;
                        pi = t.GetProperty("Wood_Carving"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Wood Processing":
                        curvalue = SkillClass.Wood_Processing;
                        pi = t.GetProperty("Wood_Processing"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Avoidance":
                        curvalue = SkillClass.Avoidance;
                        pi = t.GetProperty("Avoidance"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Dispense Decoy":
                        curvalue = SkillClass.Dispense_Decoy;
                        pi = t.GetProperty("Dispense_Decoy"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Dodge":
                        curvalue = SkillClass.Dodge;
                        pi = t.GetProperty("Dodge"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Evade":
                        curvalue = SkillClass.Evade;
                        pi = t.GetProperty("Evade"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Color Matching":
                        curvalue = SkillClass.Color_Matching;
                        pi = t.GetProperty("Color_Matching"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Coloring":
                        curvalue = SkillClass.Coloring;
                        pi = t.GetProperty("Coloring"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    // "Coloring Methodology" also contains "Coloring". The longest-name rule in
                    // the fallback search sends such lines here rather than to the Coloring case.
                    case "Coloring Methodology":
                        curvalue = SkillClass.Coloring_Methodology;
                        pi = t.GetProperty("Coloring_Methodology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Fashion Design":
                        curvalue = SkillClass.Fashion_Design;
                        pi = t.GetProperty("Fashion_Design"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Glamor":
                        curvalue = SkillClass.Glamor;
                        pi = t.GetProperty("Glamor"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Make Textile":
                        curvalue = SkillClass.Make_Textile;
                        pi = t.GetProperty("Make_Textile"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Material Comprehension":
                        curvalue = SkillClass.Material_Comprehension;
                        pi = t.GetProperty("Material_Comprehension"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Surface Composition":
                        curvalue = SkillClass.Surface_Composition;
                        pi = t.GetProperty("Surface_Composition"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Tailoring":
                        curvalue = SkillClass.Tailoring;
                        pi = t.GetProperty("Tailoring"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Texture Pattern Matching":
                        curvalue = SkillClass.Texture_Pattern_Matching;
                        pi = t.GetProperty("Texture_Pattern_Matching"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Alertness":
                        curvalue = SkillClass.Alertness;
                        pi = t.GetProperty("Alertness"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Athletics":
                        curvalue = SkillClass.Athletics;
                        pi = t.GetProperty("Athletics"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Bravado":
                        curvalue = SkillClass.Bravado;
                        pi = t.GetProperty("Bravado"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Coolness":
                        curvalue = SkillClass.Coolness;
                        pi = t.GetProperty("Coolness"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Courage":
                        curvalue = SkillClass.Courage;
                        pi = t.GetProperty("Courage"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Dexterity":
                        curvalue = SkillClass.Dexterity;
                        pi = t.GetProperty("Dexterity"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Intuition":
                        curvalue = SkillClass.Intuition;
                        pi = t.GetProperty("Intuition"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Perception":
                        curvalue = SkillClass.Perception;
                        pi = t.GetProperty("Perception"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    // The debug sample line processed at Start ends up in this case.
                    case "Quickness":
                        curvalue = SkillClass.Quickness;
                        pi = t.GetProperty("Quickness"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Serendipity":
                        curvalue = SkillClass.Serendipity;
                        pi = t.GetProperty("Serendipity"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Butchering":
                        curvalue = SkillClass.Butchering;
                        pi = t.GetProperty("Butchering"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Mentor":
                        curvalue = SkillClass.Mentor;
                        pi = t.GetProperty("Mentor"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Probing":
                        curvalue = SkillClass.Probing;
                        pi = t.GetProperty("Probing"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Reaping":
                        curvalue = SkillClass.Reaping;
                        pi = t.GetProperty("Reaping"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Reclaiming":
                        curvalue = SkillClass.Reclaiming;
                        pi = t.GetProperty("Reclaiming"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Salvaging":
                        curvalue = SkillClass.Salvaging;
                        pi = t.GetProperty("Salvaging"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Scan Animal":
                        curvalue = SkillClass.Scan_Animal;
                        pi = t.GetProperty("Scan_Animal"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Scan Human":
                        curvalue = SkillClass.Scan_Human;
                        pi = t.GetProperty("Scan_Human"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Scan Mutant":
                        curvalue = SkillClass.Scan_Mutant;
                        pi = t.GetProperty("Scan_Mutant"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Scan Robot":
                        curvalue = SkillClass.Scan_Robot;
                        pi = t.GetProperty("Scan_Robot"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Scan Technology":
                        curvalue = SkillClass.Scan_Technology;
                        pi = t.GetProperty("Scan_Technology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Scavenging":
                        curvalue = SkillClass.Scavenging;
                        pi = t.GetProperty("Scavenging"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Scourging":
                        curvalue = SkillClass.Scourging;
                        pi = t.GetProperty("Scourging"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Skinning":
                        curvalue = SkillClass.Skinning;
                        pi = t.GetProperty("Skinning"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Anatomy":
                        curvalue = SkillClass.Anatomy;
                        pi = t.GetProperty("Anatomy"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Diagnosis":
                        curvalue = SkillClass.Diagnosis;
                        pi = t.GetProperty("Diagnosis"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Doctor":
                        curvalue = SkillClass.Doctor;
                        pi = t.GetProperty("Doctor"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "First Aid":
                        curvalue = SkillClass.First_Aid;
                        pi = t.GetProperty("First_Aid"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Medical Therapy":
                        curvalue = SkillClass.Medical_Therapy;
                        pi = t.GetProperty("Medical_Therapy"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Medicine":
                        curvalue = SkillClass.Medicine;
                        pi = t.GetProperty("Medicine"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Treatment":
                        curvalue = SkillClass.Treatment;
                        pi = t.GetProperty("Treatment"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Bioregenesis":
                        curvalue = SkillClass.Bioregenesis;
                        pi = t.GetProperty("Bioregenesis"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Concentration":
                        curvalue = SkillClass.Concentration;
                        pi = t.GetProperty("Concentration"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Cryogenics":
                        curvalue = SkillClass.Cryogenics;
                        pi = t.GetProperty("Cryogenics"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Electrokinesis":
                        curvalue = SkillClass.Electrokinesis;
                        pi = t.GetProperty("Electrokinesis"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Ethereal Soul Language":
                        curvalue = SkillClass.Ethereal_Soul_Language;
                        pi = t.GetProperty("Ethereal_Soul_Language"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Force Merge":
                        curvalue = SkillClass.Force_Merge;
                        pi = t.GetProperty("Force_Merge"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Jamming":
                        curvalue = SkillClass.Jamming;
                        pi = t.GetProperty("Jamming"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Mindforce Harmony":
                        curvalue = SkillClass.Mindforce_Harmony;
                        pi = t.GetProperty("Mindforce_Harmony"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Power Catalyst":
                        curvalue = SkillClass.Power_Catalyst;
                        pi = t.GetProperty("Power_Catalyst"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Pyrokinesis":
                        curvalue = SkillClass.Pyrokinesis;
                        pi = t.GetProperty("Pyrokinesis"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Sweat Gatherer":
                        curvalue = SkillClass.Sweat_Gatherer;
                        pi = t.GetProperty("Sweat_Gatherer"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Telepathy":
                        curvalue = SkillClass.Telepathy;
                        pi = t.GetProperty("Telepathy"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Translocation":
                        curvalue = SkillClass.Translocation;
                        pi = t.GetProperty("Translocation"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Archaeological Lore":
                        curvalue = SkillClass.Archaeological_Lore;
                        pi = t.GetProperty("Archaeological_Lore"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Artefact Preservation":
                        curvalue = SkillClass.Artefact_Preservation;
                        pi = t.GetProperty("Artefact_Preservation"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Drilling":
                        curvalue = SkillClass.Drilling;
                        pi = t.GetProperty("Drilling"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Drilling Expertise":
                        curvalue = SkillClass.Drilling_Expertise;
                        pi = t.GetProperty("Drilling_Expertise"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Extraction":
                        curvalue = SkillClass.Extraction;
                        pi = t.GetProperty("Extraction"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Geology":
                        curvalue = SkillClass.Geology;
                        pi = t.GetProperty("Geology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Ground Assessment":
                        curvalue = SkillClass.Ground_Assessment;
                        pi = t.GetProperty("Ground_Assessment"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Metallurgy":
                        curvalue = SkillClass.Metallurgy;
                        pi = t.GetProperty("Metallurgy"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Miner":
                        curvalue = SkillClass.Miner;
                        pi = t.GetProperty("Miner"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Mineral Sense":
                        curvalue = SkillClass.Mineral_Sense;
                        pi = t.GetProperty("Mineral_Sense"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Mining":
                        curvalue = SkillClass.Mining;
                        pi = t.GetProperty("Mining"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Precision Artefact Extraction":
                        curvalue = SkillClass.Precision_Artefact_Extraction;
                        pi = t.GetProperty("Precision_Artefact_Extraction"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Prospecting":
                        curvalue = SkillClass.Prospecting;
                        pi = t.GetProperty("Prospecting"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Resource Gathering":
                        curvalue = SkillClass.Resource_Gathering;
                        pi = t.GetProperty("Resource_Gathering"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Surveying":
                        curvalue = SkillClass.Surveying;
                        pi = t.GetProperty("Surveying"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Treasure Sense":
                        curvalue = SkillClass.Treasure_Sense;
                        pi = t.GetProperty("Treasure_Sense"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Analysis":
                        curvalue = SkillClass.Analysis;
                        pi = t.GetProperty("Analysis"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Animal Lore":
                        curvalue = SkillClass.Animal_Lore;
                        pi = t.GetProperty("Animal_Lore"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Animal Taming":
                        curvalue = SkillClass.Animal_Taming;
                        pi = t.GetProperty("Animal_Taming"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Biology":
                        curvalue = SkillClass.Biology;
                        pi = t.GetProperty("Biology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Botany":
                        curvalue = SkillClass.Botany;
                        pi = t.GetProperty("Botany"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Computer":
                        curvalue = SkillClass.Computer;
                        pi = t.GetProperty("Computer"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Deep Space Knowledge":
                        curvalue = SkillClass.Deep_Space_Knowledge;
                        pi = t.GetProperty("Deep_Space_Knowledge"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Electronics":
                        curvalue = SkillClass.Electronics;
                        pi = t.GetProperty("Electronics"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Engineering":
                        curvalue = SkillClass.Engineering;
                        pi = t.GetProperty("Engineering"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Genetics":
                        curvalue = SkillClass.Genetics;
                        pi = t.GetProperty("Genetics"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Mechanics":
                        curvalue = SkillClass.Mechanics;
                        pi = t.GetProperty("Mechanics"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Robotology":
                        curvalue = SkillClass.Robotology;
                        pi = t.GetProperty("Robotology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Scientist":
                        curvalue = SkillClass.Scientist;
                        pi = t.GetProperty("Scientist"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Spacecraft Pilot":
                        curvalue = SkillClass.Spacecraft_Pilot;
                        pi = t.GetProperty("Spacecraft_Pilot"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Spacecraft Systems":
                        curvalue = SkillClass.Spacecraft_Systems;
                        pi = t.GetProperty("Spacecraft_Systems"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Xenobiology":
                        curvalue = SkillClass.Xenobiology;
                        pi = t.GetProperty("Xenobiology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Zoology":
                        curvalue = SkillClass.Zoology;
                        pi = t.GetProperty("Zoology"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Promoter Rating":
                        curvalue = SkillClass.Promoter_Rating;
                        pi = t.GetProperty("Promoter_Rating"); pi.SetValue(null, (curvalue + sVal));
                        break;
                    case "Reputation":
                        curvalue = SkillClass.Reputation;
                        pi = t.GetProperty("Reputation"); pi.SetValue(null, (curvalue + sVal));
                        break;

                    // Reached only for names that have no case above. Only a console message
                    // results, and no property changes.
                    default:
                        Console.WriteLine("Default case");
                        break;
                }
                // Redraws after every gain that passed the test above, even when the default case
                // changed nothing.
                SortandShowSkills();
            }
        }

        public static void SortandShowSkills()
        {
            // Counted before the redraw, so it advances even if the redraw below fails.
            g.skillswritten += 1;
            double totalpoints = 0;
            int numberoflines = 0; int maxlines = 28;
            // Emptied first, so the Add calls below do not collide with the keys from the previous
            // call.
            sortedskilllist.Clear();

            try
            {
                // The whole rebuild runs on the UI thread. The nested calls to OutSkillbox and
                // OutTotalskillsfield therefore invoke on the same thread and run directly.
                AppWindow.Skillbox.Dispatcher.Invoke(() =>
                {
                    AppWindow.Skillbox.Document.Blocks.Clear();
                    foreach (PropertyInfo prop in typeof(SkillClass).GetProperties())
                    {
                        // The properties are static, so they are read with a null target, as
                        // Gainskill writes them. Keys are property names with underscores turned
                        // into spaces, e.g. "Beauty_Sense" becomes "Beauty Sense". A property
                        // named without underscores, such as PowerFist, keeps that spelling here.
                        // Two properties that mapped to the same key would make Add throw, and the
                        // catch below would log it.
                        sortedskilllist.Add(prop.Name.Replace("_", " "), Convert.ToDouble(prop.GetValue(null)));
                        totalpoints += Convert.ToDouble(prop.GetValue(null));
                    }

                    // LINQ's orderby is stable, so skills with equal values keep the list's sorted
                    // key order.
                    var values = from pair in sortedskilllist
                                 orderby pair.Value descending
                                 select pair;

                    foreach (KeyValuePair<string, double> kvp in values)
                    {
                        // Skills at zero are skipped and do not count toward the line limit.
                        if (kvp.Value != 0)
                        {
                            numberoflines += 1;
                            // For example, 12.3456789 is shown as 12.34568.
                            double roundedskillvalue = Math.Round(kvp.Value, 5);
                            OutSkillbox(kvp.Key + " - " + roundedskillvalue.ToString());
                            // At most 28 lines are shown. Stopping here only shortens the display
                            // and does not change the total.
                            if (numberoflines == maxlines)
                            {
                                break;
                            }
                        }
                    }
                   // The total sums every property, including those below the 28 shown and those
                   // at zero.
                   OutTotalskillsfield(Math.Round(totalpoints, 5));
                });
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }
            // Checked outside the try, after the box holds the new list. SkillsToFile resets the
            // count, so the file is rewritten on every 20th update.
            if (g.skillswritten == 20)
            {
                // SkillsToFile reads the box's document, so it runs through the dispatcher.
                AppWindow.Skillbox.Dispatcher.Invoke(() => SkillsToFile(g.rootpath, g.outskillsfile));
            }
        }

        private bool MonitorFile()
        {
            // Both buttons are disabled during the check. On failure they stay that way until the
            // Start handler re-enables Start.
            ChangeButtonState("Starting", false, false);
            Outbuf("Trying to open logfile: ", "(", g.logpath + "\\" + g.logfile, ")");
            // Only existence is checked here. FileLogWatch then reads the file's length to set the
            // starting read position.
            bool fileexists = File.Exists(g.logpath + "\\" + g.logfile);
            if (fileexists)
            {
                ChangeButtonState("Started", false, true);
                Outbuf("Logfile opened successfully: ", "(", g.logpath + "\\" + g.logfile, ")");

                // Enables events and sets readposition to the current length, so lines already in
                // the log are not processed.
                FileLogWatch(true);

                Outbuf("New watchdog is started...");
                return true;
            }
            else return false;
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            // Unlocks the inputs so names and follow text can be changed before the next Start.
            AppWindow.AvatarNameTextbox.IsEnabled = true;
            AppWindow.TeamNameTextbox.IsEnabled = true;
            AppWindow.FollowTextBox.IsEnabled = true;
            ChangeButtonState("Start", true, false);
            // Disposes the watcher. Totals, counters and readposition are kept, but the next start
            // sets readposition to the file's length again, so lines written while stopped are
            // skipped.
            FileLogWatch(false);
            Outbuf("Monitoring stopped");
        }

        public static void Outbuf(params string[] infoblock)
        {
            try
            {
                // Invoke runs the update on the UI thread and waits for it. A caller on the
                // watcher's thread blocks until the text is shown, and a call from the UI thread
                // runs directly.
                AppWindow.Ricchie.Dispatcher.Invoke(() =>
                {
                    Array.ForEach(infoblock, AppWindow.Ricchie.AppendText);
                    // A carriage return ends each entry, so all arguments of one call form a
                    // single line.
                    AppWindow.Ricchie.AppendText("\r");
                    AppWindow.Ricchie.ScrollToEnd();
                });
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }
        }

        public static void OutFollowbox(string infoblock)
        {
            try
            {
                // Shows the follow total before the line is appended, so the box and the file
                // agree once the steps below finish.
                AppWindow.Dispatcher.Invoke(() =>
                {
                    AppWindow.textbox_follow_value.Text = g.totalfollowvalue.ToString();
                });
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }
            try
            {
                AppWindow.FollowBox.Dispatcher.Invoke(() =>
                {
                    AppWindow.FollowBox.AppendText(infoblock + "\r");
                    AppWindow.FollowBox.ScrollToEnd();
                });
                // Runs after the append, on the UI thread, so the rewritten follow file already
                // contains this line.
                AppWindow.FollowBox.Dispatcher.Invoke(() => FollowToFile(g.rootpath, g.outfollowfile));
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }

            try
            {
                // Each step has its own try block, so a failure in an earlier step is logged and
                // the share is still refreshed.
                OutFollowShare();
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }
        }

        public static void ImportanceOut(params string[] infoblock)
        {
            try
            {
                // Works like Outbuf but targets the importance box, so importance lines stay out
                // of the main output.
                AppWindow.ImportanceBox.Dispatcher.Invoke(() =>
                {
                    Array.ForEach(infoblock, AppWindow.ImportanceBox.AppendText);
                    AppWindow.ImportanceBox.AppendText("\r");
                    AppWindow.ImportanceBox.ScrollToEnd();
                });
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }
        }

        public static void OutTotalskillsfield(double infoblock)
        {
            try
            {
                // Called from inside the dispatcher call of SortandShowSkills, where this Invoke
                // runs at once on the same thread.
                AppWindow.textbox_totalskills.Dispatcher.Invoke(() =>
                {
                    AppWindow.textbox_totalskills.Text = infoblock.ToString();
                });
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }
        }

        public static void OutSkillbox(params string[] infoblock)
        {
            try
            {
                // SortandShowSkills clears the box first and then calls this once per shown skill,
                // so the entries appear in sorted order.
                AppWindow.Skillbox.Dispatcher.Invoke(() =>
                {
                    Array.ForEach(infoblock, AppWindow.Skillbox.AppendText);
                    AppWindow.Skillbox.AppendText("\r");
                    AppWindow.Skillbox.ScrollToEnd();
                });
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }
        }

        public static  void OutFollowShare()
        {
            // Both totals are whole PED stored as int. Copying them to double makes the division
            // below fractional.
            double totalvalue = g.totalpedvalue;
            double followvalue = g.totalfollowvalue;
            int sharedpercent = 0;
            // Only computed when both totals are positive. Otherwise the percentage stays 0 and
            // the box shows "0%".
            if (totalvalue > 0 && followvalue > 0) {
                // Own total over follow total, times 100, rounded with halves to even. Example:
                // own 30 and follow 120 give 25. Own 1 and follow 8 give 12.5, which rounds to 12.
                sharedpercent = Convert.ToInt32(totalvalue / followvalue * 100);
                Outbuf(sharedpercent.ToString());
            }

            try
            {
                // The box is updated on every call, even when the percentage was not computed.
                AppWindow.textbox_followshare.Dispatcher.Invoke(() =>
                {
                    AppWindow.textbox_followshare.Text = sharedpercent.ToString() + "%";
                });
            }
            catch (Exception errormessage)
            {
                Errorlog(errormessage.ToString());
            }
        }
    }
}
