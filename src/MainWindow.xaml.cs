/*
 * Runs a touch-screen visual search test. A reference image is shown alone in the centre cell of a
 * numRows by numCols grid. The full grid then appears with that image repeated at one target cell,
 * and the participant touches the cell they think matches. Settings come from config.txt;
 * preCompute then fixes every trial's image set and target cell, and a separate shuffle fixes the
 * order. One-shot DispatcherTimers chain the screens: refAndTest (500 ms) shows the reference,
 * test (1 s) swaps in the grid and starts the stopwatch, a touch records a ResultCell and
 * autosaves, and the animation timer (200 ms) loops to the next trial.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Text.RegularExpressions;

namespace FindObject_wpf
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Screens in order: Start waits for the first touch, In_Test runs trials, Pause_Screen is
        /// entered with Space and left with Return, Finish_Screen covers the short gap after the
        /// last answer, Result_Screen shows the end message, and Shut_Down shows the summary and
        /// exits on the next touch.
        /// </summary>
        private enum State { Start, In_Test, Pause_Screen, Finish_Screen, Result_Screen, Shut_Down };

        /// <summary>
        /// One row of the results CSV. trialNum holds an index into testTrials, not the
        /// presentation position; locationTouched and targetLocation are row-major grid indices;
        /// the eccentricity fields are whole degrees computed from the touched cell. pracOrTest is
        /// not written to the file, but compute_median filters on it.
        /// </summary>
        private struct ResultCell
        {
            public string pracOrTest;
            public int trialNum;
            public string randType;
            public string displayedImage;
            public bool correctResponse;
            public float reactionTimeSec;
            public string chosenStim;
            public int locationTouched;
            public int targetLocation;
            public int eccentricityX;
            public int eccentricityY;
        }

        private static Action EmptyDelegate = delegate () { };

        /// <summary>
        /// Both are set to grid in myInit, so every stimulus is a square cell measured in pixels.
        /// </summary>
        private int stimHeight;
        private int stimWidth;
        /// <summary>
        /// Sum of locationRepeat after the centre entry is zeroed; a 3 by 3 grid with every other
        /// location left at 1 gives 8.
        /// </summary>
        private int numOfTrials;
        private int numOfTestStimPerScreen;
        private int numOfTotalImages;
        /// <summary>
        /// Position in the presentation order; it indexes trials, and reaching numOfTrials ends the
        /// test.
        /// </summary>
        private int curTrialNum;

        /// <summary>
        /// dotPitch converts pixel offsets to lengths for MyEccentricity, which divides them by
        /// viewingDistance, so both values must use the same length unit.
        /// </summary>
        private double dotPitch;
        private int viewingDistance;

        /// <summary>
        /// Both flags stay true in the code shown, so images are drawn in colour; false would route
        /// them through changeToGrayscale.
        /// </summary>
        private bool coloured_ref_stim = true;
        private bool coloured_test_stim = true;

        private int numStimPerRow;
        /// <summary>
        /// Seeded from a fresh Guid hash and used once to draw par_name, a five-digit number from
        /// 10000 to 99998 that is shown on the summary screen and put in the autosave file name.
        /// </summary>
        private System.Random rand_par_name;
        private string par_name;

        /// <summary>
        /// Per grid index, the number of trials that place the target there; it is built from
        /// config with a default of 1, and myInit forces the centre entry to 0.
        /// </summary>
        private List<int> locationRepeat;
        /// <summary>
        /// Parallel to testTrials: entry k is the target grid index of testTrials[k].
        /// </summary>
        private List<int> currentTrialLocations;

        /// <summary>
        /// Draws the image sets in preCompute; in fixed mode it is seeded with seed plus testSeed,
        /// so the same test series reproduces the same sets.
        /// </summary>
        private System.Random my_rand;
        private bool complete_random;
        private int testSeed;
        private int seed;
        /// <summary>
        /// Shuffled order 0..numOfTrials-1 that maps presentation position to an index into
        /// testTrials, refTrials and currentTrialLocations. Its Random is seeded from the clock, so
        /// the order varies between runs even in fixed mode.
        /// </summary>
        private List<int> trials;
        private List<int> refTrials;
        /// <summary>
        /// One list per trial, holding an imgFiles index for each grid cell in row-major order; the
        /// centre cell carries the same index as the target cell.
        /// </summary>
        private List<List<int>> testTrials;
        private List<int> recordAppearence;
        /// <summary>
        /// File paths shown in the current grid, by cell index; findObjectUserTouched reads it to
        /// name the touched image.
        /// </summary>
        private List<string> fileList;

        private Rectangle refStim;
        private string refFilename;
        private Stopwatch stopwatchTestStim;
        private int refStimDuration;
        /// <summary>
        /// One reusable Rectangle per grid cell, filled with a new ImageBrush on every trial.
        /// </summary>
        private Rectangle[] rect;

        private Line myLine1 = new Line();
        private Line myLine2 = new Line();
        private Line myLine3 = new Line();
        private Line myLine4 = new Line();

        /// <summary>
        /// Red outline for the centre cell and blue outline for a touched cell; both are one
        /// objectGap larger than a stimulus, so their stroke sits in the gap between cells.
        /// </summary>
        private Rectangle myCentreRect = new Rectangle();
        private Rectangle mySelectedRect = new Rectangle();

        private string imgdir;
        private string[] imgFiles;

        private WindowInput inputWin;

        /// <summary>
        /// Layout in pixels: grid is the side of a square cell, objectGap the spacing between
        /// cells, and the two gaps are the outer margins that centre the grid in the window.
        /// </summary>
        private int numCols;
        private int numRows;
        private int grid;
        private int topBottomGap;
        private int leftRightGap;
        private int objectGap;

        private int windowWidth;
        private int windowHeight;
        private int windowCenterX;
        private int windowCenterY;

        private State state;

        /// <summary>
        /// One label reused for the start, break, end and summary messages; it has to be re-added
        /// to the canvas after each clear.
        /// </summary>
        Label label_notification;
        /// <summary>
        /// Fixed for the whole run from par_name and the start time, so each autosave overwrites
        /// the same file with all results so far.
        /// </summary>
        string autoSaveName;
        string resultFileName;

        List<ResultCell> results;

        /// <summary>
        /// Each timer behaves as one-shot: its Tick handler stops it first, and the next timer in
        /// the chain is started explicitly.
        /// </summary>
        System.Windows.Threading.DispatcherTimer test_dispatcherTimer;
        System.Windows.Threading.DispatcherTimer refAndTest_dispatcherTimer;
        System.Windows.Threading.DispatcherTimer touchStimAnimation_dispatcherTimer;
        System.Windows.Threading.DispatcherTimer finishScreen_dispatcherTimer;

        /// <summary>
        /// Gates the answer-recording part of Window_MouseDown. displayTestStim sets it, so touches
        /// during the reference stage are ignored, and recording an answer clears it.
        /// </summary>
        bool allowTouchResponse;

        public VerticalAlignment Center { get; private set; }

        /// <summary>
        /// Takes the result file name from the input window before myInit, which builds the whole
        /// trial plan and therefore has to run before any screen is shown.
        /// </summary>
        public MainWindow(WindowInput inputWin)
        {
            InitializeComponent();
            this.KeyDown += new KeyEventHandler(MyKeyDown);

            this.inputWin = inputWin;
            resultFileName = this.inputWin.testResultName;

            myInit();
            this.Hide(); this.Show();  //hide it and then show it again to get it to the front.
        }

        /// <summary>
        /// Reads config, sizes the layout, creates timers and rectangles, and loads the image list,
        /// then precomputes all trials. preCompute depends on every earlier step, so it comes last.
        /// </summary>
        private void myInit()
        {
            allowTouchResponse = true;

            // A Guid hash gives a seed that differs between runs without depending on the clock.
            Guid g = Guid.NewGuid();
            int GuidHashCode = g.GetHashCode();
            rand_par_name = new System.Random(GuidHashCode);
            int par_name_num = rand_par_name.Next(10000, 99999);
            par_name = par_name_num.ToString();

            MyReadConfigFile();
            // Excludes the centre cell as a target. This must follow MyReadConfigFile, which
            // creates locationRepeat, and precede the trial count below. For a 3 by 5 grid the
            // centre index is 15 / 2 = 7, which is row 1, column 2.
            locationRepeat[numRows * numCols / 2] = 0;

            // The {0:...} item formats DateTime.Now, giving one autosave name per run.
            autoSaveName = string.Format("autosave_" + par_name + "_{0:yyyy-MM-dd_HH-mm-ss}.csv", DateTime.Now);

            
            numStimPerRow = numCols;
            objectGap = 10;

            //calculate the grid size, based on objectGap

            if (System.Convert.ToDouble(numCols) / numRows > System.Convert.ToDouble(windowWidth) / windowHeight)
            {
                // When the grid is relatively wider than the window, width limits the cell size
                // and the spare height is split between top and bottom.
                leftRightGap = objectGap / 2;
                grid = (windowWidth - numCols * objectGap) / numCols;
                topBottomGap = (windowHeight - grid * numRows - numRows * objectGap) / 2;
            }
            else
            {
                // Otherwise height limits the cell size. Example: a 1920 by 1080 window with 5
                // columns and 3 rows compares 1.67 with 1.78, so this branch runs: grid = (1080 -
                // 30) / 3 = 350, and leftRightGap = (1920 - 1750 - 50) / 2 = 60.
                topBottomGap = objectGap / 2;
                grid = (windowHeight - numRows * objectGap) / numRows;
                leftRightGap = (windowWidth - grid * numCols - numCols * objectGap) / 2;
            }

            //count the trial number
            for (int i = 0; i < numCols * numRows; i++)
            {
                this.numOfTrials += locationRepeat[i];
            }

            curTrialNum = 0;
            // Every cell, the centre included, gets a rectangle; during the test grid the centre
            // shows the reference again.
            numOfTestStimPerScreen = numRows * numCols;

            rect = new Rectangle[this.numOfTestStimPerScreen];

            recordAppearence = new List<int>();
            state = State.Start;
            label_notification = new Label();
            label_notification.Foreground = new SolidColorBrush(Colors.Black);
            label_notification.Background = new SolidColorBrush(Colors.White);

            windowCenterX = windowWidth / 2;
            windowCenterY = windowHeight / 2;

            // In fixed mode the seed is 520 plus the configured test series; for example, series 3
            // gives seed 523.
            this.seed = 520;
            if (complete_random)
            {
                this.my_rand = new System.Random();
            }else
            {
                this.my_rand = new System.Random(this.seed + this.testSeed);
            }

            // Seconds the reference stays alone before the grid replaces it; this value sets the
            // interval of test_dispatcherTimer.
            refStimDuration = 1;

            stimHeight = grid;
            stimWidth = grid;

            refStim = new Rectangle();
            refStim.Width = this.stimWidth;
            refStim.Height = this.stimHeight;

            for (int i = 0; i < this.numOfTestStimPerScreen; i++)
            {
                this.rect[i] = new Rectangle();
                this.rect[i].Width = this.stimWidth;
                this.rect[i].Height = this.stimHeight;
            }

            this.fileList = new List<string>();

            test_dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            test_dispatcherTimer.Tick += new EventHandler(test_dispatcherTimer_Tick);
            test_dispatcherTimer.Interval = new TimeSpan(0, 0, 0, this.refStimDuration, 0);

            refAndTest_dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            refAndTest_dispatcherTimer.Tick += new EventHandler(displayRefAndTest_Tick);
            refAndTest_dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);

            touchStimAnimation_dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            touchStimAnimation_dispatcherTimer.Tick += new EventHandler(touchStimAnimation_Tick);
            touchStimAnimation_dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);

            finishScreen_dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            finishScreen_dispatcherTimer.Tick += new EventHandler(finishScreen_Tick);
            finishScreen_dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);


            this.stopwatchTestStim = new Stopwatch();

            results = new List<ResultCell>();

            // find the file directorys
            imgdir = Directory.GetCurrentDirectory() + "\\my_image_folder";
            // If the folder cannot be read, an error is shown and shutdown is requested.
            try
            {
                imgFiles = Directory.GetFiles(imgdir, "*.jpg");
            }
            catch (Exception)
            {
                Console.WriteLine("Cannot find images.Please make sure 'my_image_folder' is in the same location as crazy_search.exe");
                System.Windows.MessageBox.Show("Cannot find images. Please make sure 'my_image_folder' is in the same location as crazy_search.exe.", "Error");
                this.Close();
                this.shutdown();
            }

            numOfTotalImages = this.imgFiles.Length;
            // selectMfromN needs at least one distinct image per cell, otherwise it could never
            // finish drawing; a 3 by 5 grid needs 15 or more jpg files.
            if(numOfTotalImages < (numRows*numCols))
            {
                System.Windows.MessageBox.Show("The images are too few. Please make sure the number of images in 'my_image_folder' is larger than row number X column number.", "Error");
                this.Close();
                this.shutdown();
                return;
            }
            this.trials = new List<int>();
            this.testTrials = new List<List<int>>();
            this.refTrials = new List<int>();


            // StrokeThickness is half the gap, so the outline fills the space between the centre
            // cell and its neighbours.
            myCentreRect.Stroke = System.Windows.Media.Brushes.Red;
            myCentreRect.StrokeThickness = objectGap/2;
            myCentreRect.Width = stimWidth + objectGap;
            myCentreRect.Height = stimHeight + objectGap;

            mySelectedRect.Stroke = System.Windows.Media.Brushes.Blue;
            mySelectedRect.StrokeThickness = objectGap/2;
            mySelectedRect.Width = stimWidth+ objectGap;
            mySelectedRect.Height = stimHeight+ objectGap;

            // Must run last: it uses my_rand, the image count, locationRepeat and numOfTrials,
            // which are all set above.
            preCompute();
        }

        /// <summary>
        /// Rejection sampling of m distinct values from 0..n-1, kept in draw order. It requires m
        /// &lt;= n, or the loop never ends. Each Contains call is a linear scan, which is cheap for
        /// grid-sized m.
        /// </summary>
        private List<int> selectMfromN(int m, int n )
        {
            // select m numbers from range {0,1,... n-1}
            List < int > m_selected = new List<int>();

            while (m_selected.Count < m)
            {
                int number = this.my_rand.Next(0, n);
                if (!m_selected.Contains(number))
                {
                    m_selected.Add(number);
                }
            }
            // select m numbers from n
            return m_selected;
        }

        /// <summary>
        /// Linear scan that returns true at the first entry equal to centreImageIndex, and false
        /// when there is no match or the list is empty.
        /// </summary>
        private bool checkIfAlreadyUsed(int centreImageIndex)
        {
            for(int i =0;i<recordAppearence.Count;i++)
            {
                if (this.recordAppearence[i] == centreImageIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds testTrials in location order. It walks grid indices upward, skips the centre and
        /// zero-repeat cells, and adds locationRepeat[i] trials targeting cell i, each with a fresh
        /// set of distinct images. Example: on a 3 by 3 grid with location 2 set to 2, the targets
        /// come out 0, 1, 2, 2, 3, 5, 6, 7, 8, nine trials in all. The shuffled trials list then
        /// sets the presentation order.
        /// </summary>
        private void preCompute()
        {
            // This uses its own clock-seeded Random, so it does not consume values from my_rand's
            // sequence.
            trials = generateUniqueRandomNumbersWithRandomSeed(numOfTrials);

            currentTrialLocations = new List<int>();

            // n counts the trials made so far, and x counts the trials made for the current cell
            // i.
            int n=0;
            int x = 0;
            int i = 0; 
            while (n < numOfTrials)
            {
                // The loop ends because numOfTrials equals the sum of the non-centre repeats.
                if(locationRepeat[i]==0 || i == numOfTestStimPerScreen / 2)
                {
                    i += 1;
                } else
                {
                    List<int> chosenNumbers = this.selectMfromN(this.numOfTestStimPerScreen, this.numOfTotalImages);
                    // Copies the target cell's image into the centre slot, so the reference
                    // matches exactly one other cell; the image originally drawn for the centre is
                    // dropped.
                    chosenNumbers[this.numOfTestStimPerScreen / 2] = chosenNumbers[i];
                   
                    currentTrialLocations.Add(i);
                    testTrials.Add(chosenNumbers);
                    n += 1;
                    x += 1;
                    // After the last repeat for cell i, the walk moves to the next cell and resets
                    // the per-cell count.
                    if (x >= locationRepeat[i])
                    {
                        x = 0;
                        i += 1;
                    }
                }
            }

            // Each trial's reference is its centre image, which equals its target image because of
            // the copy above.
            for (n = 0; n < numOfTrials; n++)
            {
                int centreIndex = numOfTestStimPerScreen / 2;
                refTrials.Add(testTrials[n][centreIndex]);
            }
        }

        /// <summary>
        /// The same rejection sampling as selectMfromN with m = n, giving a full permutation of
        /// 0..maxNumber-1 drawn from my_rand.
        /// </summary>
        private List<int> generateUniqueRandomNumbers(int maxNumber)
        {
            // select m numbers from range {0,1,... n-1}
            List<int> m_selected = new List<int>();

            while (m_selected.Count < maxNumber)
            {
                int number = this.my_rand.Next(0, maxNumber);
                if (!m_selected.Contains(number))
                {
                    m_selected.Add(number);
                }
            }
            // select m numbers from n
            return m_selected;
        }

        /// <summary>
        /// Full permutation of 0..maxNumber-1 from a Random seeded with the current millisecond (0
        /// to 999); zero gives an empty list.
        /// </summary>
        private List<int> generateUniqueRandomNumbersWithRandomSeed(int maxNumber)
        {
            Random randTrial = new Random(DateTime.Now.Millisecond);

            // select m numbers from range {0,1,... n-1}
            List<int> m_selected = new List<int>();

            while (m_selected.Count < maxNumber)
            {
                int number = randTrial.Next(0, maxNumber);
                if (!m_selected.Contains(number))
                {
                    m_selected.Add(number);
                }
            }
            
            return m_selected;
        }

        /// <summary>
        /// Ends the reference stage: after refStimDuration seconds the canvas is cleared and the
        /// full grid is shown, which starts reaction timing.
        /// </summary>
        private void test_dispatcherTimer_Tick(object sender, EventArgs e)
        {
            test_dispatcherTimer.Stop();
            clearCanvas();
            displayTestStim();
        }

        /// <summary>
        /// Shows the start prompt. The 48-point size set here stays on the shared label for every
        /// later message.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) 
        {
            label_notification.Content = "Touch screen to start.";
            label_notification.FontSize = 48;
            label_notification.FontWeight = FontWeights.Bold;
            label_notification.Width = windowWidth;
            label_notification.Height = windowHeight;
            label_notification.UpdateLayout();
            label_notification.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            label_notification.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            myCanvas.Children.Add(label_notification);
        }

        /// <summary>
        /// Loads each cell's image for the trial at presentation position curTrialNum, and does
        /// nothing outside In_Test. fileList is rebuilt in the same order as rect, so index i names
        /// the image in cell i.
        /// </summary>
        private void selectTestImages()
        {
            this.fileList.Clear();

            if (state == State.In_Test)
            {
                for (int i = 0; i < numOfTestStimPerScreen; i++)
                {
                    String filename = imgFiles[testTrials[trials[curTrialNum]][i]];
                    fileList.Add(filename);
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(filename, UriKind.Absolute);
                    // OnLoad reads the whole file during EndInit, so the image file is not held
                    // open afterwards.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    if (coloured_test_stim)
                    {
                        rect[i].Fill = new ImageBrush(bitmap);
                    }
                    else
                    {
                        rect[i].Fill = new ImageBrush(changeToGrayscale(bitmap));
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the reference through refTrials with the same trials index that
        /// selectTestImages uses, so it matches that trial's centre and target image.
        /// </summary>
        private void selectRefImage()
        {
            if (state == State.In_Test)
            {
                refFilename = imgFiles[refTrials[trials[curTrialNum]]];
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(refFilename, UriKind.Absolute);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                if (coloured_ref_stim)
                {
                    refStim.Fill = new ImageBrush(bitmap);
                }
                else
                {
                    refStim.Fill = new ImageBrush(changeToGrayscale(bitmap));
                }
            }
        }

        /// <summary>
        /// Wraps the bitmap in a conversion to single-channel gray pixels; it is used when a
        /// coloured flag is false.
        /// </summary>
        private FormatConvertedBitmap changeToGrayscale(BitmapImage bitmap)
        {
            FormatConvertedBitmap fcb = new FormatConvertedBitmap();
            fcb.BeginInit();
            fcb.Source = bitmap;
            fcb.DestinationFormat = PixelFormats.Gray32Float;
            fcb.EndInit();         
            return fcb;
        }

        /// <summary>
        /// The outline's top-left corner is the centre cell's corner minus half a gap. Example:
        /// with grid 350, gap 10 and 3 rows, the cell top is topBottomGap + 360 and the outline top
        /// is topBottomGap + 355.
        /// </summary>
        private void drawRectOutStim()
        {
            myCanvas.Children.Add(myCentreRect);
            Canvas.SetTop(myCentreRect, topBottomGap + stimHeight * (numRows / 2) + objectGap*((numRows / 2)-0.5));
            Canvas.SetLeft(myCentreRect, leftRightGap + stimWidth * (numCols / 2) + objectGap*((numCols / 2) - 0.5));
        }

        /// <summary>
        /// The canvas is hidden before it is emptied. Clearing is needed before re-adding the
        /// shared elements, because a WPF element already in a children collection cannot be added
        /// again.
        /// </summary>
        private void clearCanvas()
        {

            myCanvas.Visibility = Visibility.Hidden;
            myCanvas.Children.Clear();
        }

        /// <summary>
        /// Places cells in row-major order with a pitch of one cell plus one gap; with 5 columns,
        /// cell 7 goes to column 2, row 1. Touches are enabled and the stopwatch is started only
        /// after all cells are placed.
        /// </summary>
        private void displayTestStim()
        {
            myCanvas.Visibility = Visibility.Visible;

            for (int i = 0; i < rect.Count(); i++)
            {
                myCanvas.Children.Add(rect[i]);
                Canvas.SetLeft(rect[i], ((i % numStimPerRow) * (stimWidth+ objectGap)) + leftRightGap);
                Canvas.SetTop(rect[i], ((i / numStimPerRow) * (stimHeight+ objectGap)) + topBottomGap);
            }

            drawRectOutStim();
            
            this.allowTouchResponse = true;
            this.stopwatchTestStim.Start();
        }

        /// <summary>
        /// Places the reference in the centre cell's slot; stimHeight also serves as the horizontal
        /// offset because cells are square. Starting the test timer here leads into the grid
        /// display.
        /// </summary>
        private void displayRefStim()
        {
            myCanvas.Visibility = Visibility.Visible;
            myCanvas.Children.Add(refStim);
            Canvas.SetLeft(refStim, leftRightGap + (stimHeight + objectGap) * (numCols / 2));
            Canvas.SetTop(refStim, topBottomGap + (stimHeight+ objectGap) * (numRows / 2));

            drawRectOutStim();
            this.test_dispatcherTimer.Start(); // timer to select testStim
        }

        /// <summary>
        /// True once every precomputed trial has been answered.
        /// </summary>
        private bool isFinished()
        {
            if (curTrialNum >= numOfTrials)
                return true;
            return false;
        }

        /// <summary>
        /// Asks for a name through a modal dialog, defaulting to resultFileName or 'result'. Only
        /// the file-name part of the choice is used; the file is written to the results folder
        /// under the working directory. Cancelling writes nothing, but the autosave file remains.
        /// </summary>
        private void saveResults()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.InitialDirectory = Directory.GetCurrentDirectory() + "\\results";
            if (resultFileName == "")
            {
                dlg.FileName = "result";
            }
            else
            {
                dlg.FileName = resultFileName;
            }
            dlg.DefaultExt = ".csv"; // Default file extension
            dlg.Filter = "Documents (.csv)|*.csv";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                save(dlg.InitialDirectory, this.getFileName(dlg.FileName));
            }

        }

        /// <summary>
        /// Returns the text after the last backslash, or the whole string when it has none.
        /// </summary>
        private string getFileName(string filePath)
        {
            string[] temp = filePath.Split('\\');
            return temp[temp.Count() - 1];
        }

        /// <summary>
        /// Writes all results so far to results\autosave under the working directory; it is called
        /// after every answered trial.
        /// </summary>
        private void autoSaveResultsUsingDate(string saveName)
        {
            string path = Directory.GetCurrentDirectory() + "\\results\\autosave";
            save(path, saveName);
        }

        /// <summary>
        /// Writes a header and one comma-separated row per ResultCell, replacing any existing file
        /// of that name. Errors from creating the directory or writing the file are shown in a
        /// message box and not thrown.
        /// </summary>
        private void save(string path, string fileName)
        {
            StringBuilder resultList = new StringBuilder();

            string line1 = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", "Rand Type","trial num", "correctResponses?", "displayed image", "reactionTime(s)", "stimChosen", "locationTouched", "targetLocation(x=result-(colNum*y); y = result/imgColNum )", "eccentricity.x", "eccentricity.y");
            resultList.AppendLine(line1);

            foreach (ResultCell rc in results)
            {
                string line = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", rc.randType, rc.trialNum, rc.correctResponse, rc.displayedImage, rc.reactionTimeSec, rc.chosenStim, rc.locationTouched, rc.targetLocation, rc.eccentricityX, rc.eccentricityY);
                resultList.AppendLine(line);
            }
            
            try {
                Directory.CreateDirectory(path);
                System.IO.File.WriteAllText(path + "\\" + fileName, resultList.ToString());
            }catch(Exception e)
            {
                System.Windows.MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Maps a canvas point to a cell. The accepted area is the grid plus half a gap on each
        /// side, and each gap is split halfway between its two cells. Example with leftRightGap 60
        /// and pitch 360: x = 414 gives (414 - 60 + 5) / 360 = 0, which is column 0, while x = 420
        /// gives column 1. Item1 is true only for a non-centre cell.
        /// </summary>
        private Tuple<bool, string, int> findObjectUserTouched(int mouseX, int mouseY)
        {
            if (mouseX > windowWidth - leftRightGap + 0.5 * objectGap || mouseX < leftRightGap - 0.5 * objectGap || mouseY > windowHeight - topBottomGap + 0.5 * objectGap || mouseY < topBottomGap - 0.5 * objectGap)
            {
                return Tuple.Create(false, "TouchedEmptyScreenNotImage",-1); //touched empty screen
            }

            int touchedNum;

            // The cast applies to the shifted coordinate, and integer division by the pitch then
            // gives the column.
            int mouseCol = (int)(mouseX - leftRightGap + 0.5*objectGap) / (grid + objectGap);
            int mouseRow = (int)(mouseY - topBottomGap + 0.5 * objectGap) / (grid + objectGap);

            touchedNum = mouseRow * numStimPerRow + mouseCol;

            

            if(mouseCol == numCols/2 && mouseRow == numRows/2)
            {
                return Tuple.Create(false, "TouchedCentreImageNotTarget", touchedNum);
            }

            touchedNum = mouseRow * numStimPerRow + mouseCol;

            // Indices past the last cell fall through to the not-an-image result.
            if (touchedNum < numOfTestStimPerScreen)
            {
                return Tuple.Create(true, getFileName(fileList[touchedNum]), touchedNum); //Tuple.Create true; file name; the imageTouchNumberInScreen
            }

            return Tuple.Create(false, "didntTouchImage", -1);
        }

        /// <summary>
        /// Returns the median reaction time of the Test session rows, and passes back the wrong
        /// count and its percentage through ref. Example: times 0.8, 1.5, 0.9 and 1.2 sort to 0.8,
        /// 0.9, 1.2, 1.5, giving (0.9 + 1.2) / 2 = 1.05; one wrong answer of four gives 25. It
        /// needs at least one matching row, which holds once the final trial is recorded.
        /// </summary>
        private float compute_median(List<ResultCell> r_list, ref float wrongAnswerPercentage,ref int numWrong, State s)
        {
            float median;
            List<float> reactTimeList = new List<float>();

            int num_result_cell = 0;
            int num_wrong_cell = 0;

            foreach(ResultCell rc in r_list)
            {
                // Window_MouseDown labels every recorded cell as Test session, so every row counts
                // here.
                if (rc.pracOrTest == "Test session") { 
                    reactTimeList.Add(rc.reactionTimeSec);
                    num_result_cell++;
                if (rc.correctResponse == false)
                    {
                        num_wrong_cell++;
                    }
                }
            }

            // Sorted ascending so that the middle entries are the median.
            reactTimeList.Sort();

            
            if (num_result_cell % 2 == 0)
            {
                median = (reactTimeList[(num_result_cell / 2) - 1] + reactTimeList[(num_result_cell / 2)]) / 2.0f;
            }
            else
            {
                median = reactTimeList[num_result_cell / 2];
            }

            // The cast to float keeps fractions; 1 wrong of 8 gives 12.5.
            wrongAnswerPercentage = (float)num_wrong_cell / num_result_cell *100.0f;
            numWrong = num_wrong_cell;

            return median;
        }

        /// <summary>
        /// Drives the screens on every touch or click. Start begins the first trial, Result_Screen
        /// shows the summary, Shut_Down exits, and Pause_Screen ignores touches. In_Test records an
        /// answer only when allowTouchResponse is set and the touch lands on a non-centre cell.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(state == State.Pause_Screen)
            {
                return;
            }
            if (state == State.Start) //before the test.
            {
                Console.WriteLine("just start");
                clearCanvas();
                // Touches stay disabled through the reference stage until displayTestStim enables
                // them.
                refAndTest_dispatcherTimer.Start();
                this.allowTouchResponse = false;
                state = State.In_Test;
                return;
            }else if (state == State.Result_Screen)
            {
                this.clearCanvas();
                myCanvas.Visibility = Visibility.Visible;

                float wrongAnswerPercentage = 0.0f;
                int numWrong = 0;
                float median_of_rt = compute_median(results, ref wrongAnswerPercentage, ref numWrong, state);

                label_notification.Content = "Median reaction time = " + median_of_rt.ToString("N2") + "s";
                // The percentage shown is the correct share, 100 minus the wrong share.
                label_notification.Content += "\n" + (100.0f - wrongAnswerPercentage).ToString("N2") + "% correction (" + numWrong + " wrong answer(s) in "+numOfTrials+" trials)";
                label_notification.Content += "\n\nRandom number = " + par_name;
                label_notification.Content += "\n\nTouch anywhere to exit.";
                label_notification.FontWeight = FontWeights.Bold;
                label_notification.Width = windowWidth;
                label_notification.Height = windowHeight;
                label_notification.UpdateLayout();
                label_notification.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                label_notification.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                myCanvas.Children.Add(label_notification);
                state = State.Shut_Down;
                return;

            }else if(state == State.Shut_Down)
            {
                this.shutdown();
            }

            if (allowTouchResponse)
            {
                // The position is rounded to whole pixels before hit-testing.
                Point mousePos = Mouse.GetPosition(myCanvas);
                int mouseX = System.Convert.ToInt32(mousePos.X);
                int mouseY = System.Convert.ToInt32(mousePos.Y);

                Tuple<bool,string,int> whichImageTouched = findObjectUserTouched(mouseX, mouseY);
                // Touches on the centre cell, in the margins or outside the grid are ignored, so
                // the trial keeps running and the stopwatch keeps counting.
                if(whichImageTouched.Item1 == false) //if the touch result wasn't over an image then do nothing
                {
                    return;
                }
                if (state == State.In_Test)
                {
                    // Cleared first, so a second touch before the next grid cannot record the same
                    // trial twice.
                    allowTouchResponse = false;

                    //record results
                    stopwatchTestStim.Stop();
                    float reactTimeSec = stopwatchTestStim.ElapsedMilliseconds / 1000.0f;
                    // Reset so that the next Start counts from zero instead of adding to this
                    // time.
                    stopwatchTestStim.Reset();
                    String refFilename_striped = this.getFileName(refFilename);
                    ResultCell cell = new ResultCell();
                    // Stores the testTrials index, which identifies the trial independently of the
                    // shuffled order.
                    cell.trialNum = trials[curTrialNum];
                    cell.pracOrTest = "Test session";

                    if (complete_random)
                    {
                        cell.randType = "Completely Random";
                        
                    }else
                    {
                        cell.randType = "Fix Random : test " + Convert.ToString(testSeed);
                    }

                    Console.WriteLine("mouse down");
                    if (whichImageTouched.Item1)
                    {
                        // The answer is correct when the touched cell's file name equals the
                        // reference's. Images within one trial are distinct and the centre is
                        // excluded, so only the target cell can match.
                        if (whichImageTouched.Item2 == refFilename_striped)
                        {
                            cell.displayedImage = refFilename_striped;
                            cell.correctResponse = true;
                            cell.chosenStim = refFilename_striped;
                            cell.reactionTimeSec = reactTimeSec;
                            cell.targetLocation = this.currentTrialLocations[this.trials[this.curTrialNum]];
                            cell.locationTouched = whichImageTouched.Item3;

                            // Placeholder values; the two calls below overwrite both pairs.
                            int posRow = 1000;
                            int posCol = 1000;
                            int pointRow = 10000;
                            int pointCol = 10000;
                            // Eccentricity is computed for the touched cell: grid offsets from the
                            // centre, then pixels, then length via dotPitch, then degrees.
                            this.MyCalculatePointPositionXY(ref posRow, ref posCol, cell.locationTouched);
                            this.MyConvertPointPositionXY2ScreenLocation(ref pointRow, ref pointCol, posRow, posCol);
                            cell.eccentricityX = MyEccentricity(pointCol * this.dotPitch, this.viewingDistance);
                            cell.eccentricityY = MyEccentricity(pointRow * this.dotPitch, this.viewingDistance);
                            this.results.Add(cell);

                            Console.WriteLine("user touched right stim = " + whichImageTouched.Item2);
                            Console.WriteLine("duration = " + cell.reactionTimeSec);
                        }else
                        {
                            cell.displayedImage = refFilename_striped;
                            cell.correctResponse = false;
                            cell.chosenStim = whichImageTouched.Item2;
                            cell.reactionTimeSec = reactTimeSec;

                            cell.targetLocation = this.currentTrialLocations[this.trials[this.curTrialNum]];
                            cell.locationTouched = whichImageTouched.Item3;

                            int posRow = 1000;
                            int posCol = 1000;
                            int pointRow = 10000;
                            int pointCol = 10000;
                            this.MyCalculatePointPositionXY(ref posRow, ref posCol, cell.locationTouched);
                            this.MyConvertPointPositionXY2ScreenLocation(ref pointRow, ref pointCol, posRow, posCol);
                            cell.eccentricityX = MyEccentricity(pointCol * this.dotPitch, this.viewingDistance);
                            cell.eccentricityY = MyEccentricity(pointRow * this.dotPitch, this.viewingDistance);
                            this.results.Add(cell);

                            Console.WriteLine("user touched wrong stim = " + whichImageTouched.Item2);
                            Console.WriteLine("duration = " + cell.reactionTimeSec);
                        }
                    }else
                    {
                        cell.displayedImage = refFilename_striped;
                        cell.correctResponse = false;
                        cell.chosenStim = whichImageTouched.Item2;
                        cell.reactionTimeSec = reactTimeSec;
                        this.results.Add(cell);
                        Console.WriteLine("duration = " + cell.reactionTimeSec);
                        Console.WriteLine("user touched blank screen ");
                    }

                    // Advanced before the autosave and the finish check, so isFinished sees the
                    // count of answered trials.
                    this.curTrialNum++;

                    // autosave in case the test has to be stopped
                    this.autoSaveResultsUsingDate(autoSaveName);
                    
                    if (isFinished())
                    {
                        state = State.Finish_Screen;

                        float wrongAnswerPercentage = 0.0f;
                        int numWrong = 0;
                        float median_of_rt = compute_median(results, ref wrongAnswerPercentage,ref numWrong, state);
                        // The save dialog is modal, so the blue highlight and the finish timer
                        // begin only after it closes.
                        saveResults();


                        doAnimationOnTouchedObj(whichImageTouched.Item3);
                        finishScreen_dispatcherTimer.Start();
                        Console.WriteLine("test notification");

                    }else
                    {
                        // The blue outline stays for the 200 ms animation interval, then the
                        // canvas is cleared and the next trial starts.
                        doAnimationOnTouchedObj(whichImageTouched.Item3);
                        touchStimAnimation_dispatcherTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Start of every trial: fills the grid rectangles and the reference for curTrialNum, then
        /// shows the reference alone and arms the timer that brings in the grid.
        /// </summary>
        private void displayRefAndTest_Tick(object sender, EventArgs e)
        {
            refAndTest_dispatcherTimer.Stop();
            selectTestImages();
            selectRefImage();
            displayRefStim();
        }

        /// <summary>
        /// Draws the blue outline around cell objNum with the same half-gap offset as the red
        /// centre outline; the centre index is skipped. Example: objNum 8 with 5 columns, pitch
        /// 360, leftRightGap 60 and topBottomGap 5 gives left 3 * 360 + 55 = 1135 and top 360 + 0 =
        /// 360.
        /// </summary>
        private void doAnimationOnTouchedObj(int objNum)
        {
            if(objNum == numCols*numRows / 2)
            {
                return;
            }

            int mySelectedRectLeft;
            int mySelectedRectTop;

            int mySelectedRectRow = objNum / numCols;

            mySelectedRectLeft = Convert.ToInt32((objNum%numCols) * (grid + objectGap) + leftRightGap - 0.5*objectGap);
            mySelectedRectTop = Convert.ToInt32(mySelectedRectRow * (grid + objectGap) + topBottomGap - 0.5 * objectGap);

            myCanvas.Children.Add(mySelectedRect);
            Canvas.SetTop(mySelectedRect, mySelectedRectTop);
            Canvas.SetLeft(mySelectedRect, mySelectedRectLeft);
        }

        /// <summary>
        /// Ends the highlight: clears the canvas and restarts the 500 ms delay before the next
        /// reference.
        /// </summary>
        private void touchStimAnimation_Tick(object sender, EventArgs e)
        {
            touchStimAnimation_dispatcherTimer.Stop();
            clearCanvas();
            refAndTest_dispatcherTimer.Start();
        }

        /// <summary>
        /// Shows the end message and moves to Result_Screen; the next touch then shows the summary.
        /// </summary>
        private void finishScreen_Tick(object sender, EventArgs e)
        {
            this.finishScreen_dispatcherTimer.Stop();
            this.clearCanvas();
            this.myCanvas.Visibility = Visibility.Visible;
            label_notification.Content = "End of the test.";
            label_notification.FontWeight = FontWeights.Bold;
            label_notification.Width = windowWidth;
            label_notification.Height = windowHeight;
            label_notification.UpdateLayout();
            label_notification.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            label_notification.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            myCanvas.Children.Add(label_notification);
            allowTouchResponse = true;

            this.state = State.Result_Screen;
        }

        /// <summary>
        /// Ends the whole application, not just this window.
        /// </summary>
        private void shutdown()
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Escape exits at any time. Space pauses only during In_Test, stopping all four timers and
        /// discarding the running reaction time. Return resumes from a pause by restarting the
        /// reference stage for curTrialNum, so a trial interrupted before an answer is shown again
        /// from its reference.
        /// </summary>
        private void MyKeyDown(object sender, KeyEventArgs e) //handle keydown responses
        {
            if (e.Key == Key.Escape)
            {
                Close();
                System.Windows.Application.Current.Shutdown();
            }
            else if(e.Key == Key.Space)
            {
                if (state == State.In_Test)
                {
                    state = State.Pause_Screen;

                    // All four timers are stopped because the pause can fall in any stage of a
                    // trial.
                    this.test_dispatcherTimer.Stop();
                    this.refAndTest_dispatcherTimer.Stop();
                    this.touchStimAnimation_dispatcherTimer.Stop();
                    this.finishScreen_dispatcherTimer.Stop();

                    this.clearCanvas();
                    myCanvas.Visibility = Visibility.Visible;
                    label_notification.Content = "Please have a break.";
                    label_notification.FontWeight = FontWeights.Bold;
                    label_notification.Width = windowWidth;
                    label_notification.Height = windowHeight;
                    label_notification.UpdateLayout();
                    label_notification.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    label_notification.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    myCanvas.Children.Add(label_notification);

                    stopwatchTestStim.Stop();
                    stopwatchTestStim.Reset();
                }


            }
            else if (e.Key == Key.Return)
            {
                if (state == State.Pause_Screen)
                {
                    Console.WriteLine("state Pause_Screen to In_Test");
                    clearCanvas();
                    refAndTest_dispatcherTimer.Start();
                    this.allowTouchResponse = false;
                    state = State.In_Test;
                }
            }
        }
        // deal with the configuration file

        private void MyReadConfigFile()
        {
            // Reads config.txt from the working directory; any read or parse failure shows an
            // error and requests shutdown.
            try
            {
                using (StreamReader sr = new StreamReader("config.txt"))
                {
                    // Splitting on carriage returns leaves a line feed at the start of each
                    // following line; the Trim calls in the parser remove it.
                    string[] configMessage = sr.ReadToEnd().Split('\r');
                    MyParseConfigFile(configMessage);
                }
            }catch(Exception e)
            {
                System.Console.WriteLine("The config file could not be read or content is not in the correct format.");
                System.Console.WriteLine(e.Message);
                System.Windows.MessageBox.Show("The config file could not be read or content is not in the correct format.", "Error");
                this.Close();
                this.shutdown();
                
            }

        }

        /// <summary>
        /// Each line has the form 'title: value'. A line without a colon, or a value that fails to
        /// convert outside an inner try, throws into the catch below, which reports the line and
        /// requests shutdown. Location lines must come after both the row and column counts,
        /// because locationRepeat is created only once both are nonzero.
        /// </summary>
        private void MyParseConfigFile(string[] lines)
        {
            bool hasSetListLength = false;

            for (int i=0; i< lines.Count();i++)
            {
                try
                {
                    lines[i].Trim();
                    if (lines[i].Trim() == "")
                    {
                        continue;
                    }

                    // The title is the text before the first colon, and the value is the text
                    // between the first and second colon.
                    string[] temp = lines[i].Split(':');
                    string title = temp[0].TrimStart().TrimEnd();
                    // Every whitespace character is stripped from the value, so 'screen width : 1
                    // 920' reads as 1920.
                    string value = Regex.Replace(temp[1], @"\s+", "");

                    if (title == "test mode")
                    {
                        if(value == "cr")
                        {
                            this.complete_random = true;
                        }else if(value == "fr")
                        {
                            this.complete_random = false;
                        }else
                        {
                            System.Windows.MessageBox.Show("Unknown test mode is used.\nPlease make sure the 'test mode' is either set to 'cr' or 'fr'.");
                        }
                    }
                    if (title == "test series")
                    {                        
                        try
                        {
                            this.testSeed = Convert.ToInt32(value);
                        }
                        catch (Exception)
                        {
                            System.Windows.MessageBox.Show("Please make sure the 'test series' is not a negative number");
                        }
                    }
                    // A title of exactly // skips the remaining checks; it is tested only after
                    // the test mode and test series checks.
                    if (title == "//")
                    {
                        continue;
                    }
                    if (title == "number of rows")
                    {
                        try
                        {
                            this.numRows = Convert.ToInt32(value);
                            Console.WriteLine(title + " = " + value);
                        }catch(Exception)
                        {
                            System.Windows.MessageBox.Show("Please make sure the 'numRows' is an integer number");
                        }
                        // Accepts 1 or an odd number of at least 3; anything else requests
                        // shutdown. A failed conversion leaves the previous value, and the same
                        // check is applied to it.
                        if (this.numRows > 2)
                        {                           
                            if ((this.numRows % 2) == 0)
                            {
                                System.Windows.MessageBox.Show("Please make sure the 'number of rows' is an odd number.\nRead Crazy Search Instructions for reference.");
                                this.shutdown();
                            }
                        }else if(this.numRows != 1)
                        {
                            System.Windows.MessageBox.Show("Please make sure the 'number of rows' >= 0 and is an odd number.\nRead Crazy Search Instructions for reference.");
                            this.shutdown();
                        }
                    }
                    if (title == "number of columns")
                    {
                        this.numCols = Convert.ToInt32(value);
                        Console.WriteLine(title + " = " + value);
                        
                        // An even count only warns here. With odd counts on both axes, numRows *
                        // numCols / 2 is the true centre; for 3 by 5 it is 15 / 2 = 7.
                        if ((this.numCols % 2) == 0)
                        {
                            System.Windows.MessageBox.Show("Please make sure the 'number of columns' is an odd number.\nRead Crazy Search Instructions for reference.");
                        }
                        
                    }
                    // Runs once, as soon as both counts are nonzero, filling in one repeat per
                    // cell.
                    if(!hasSetListLength && this.numCols!=0 && this.numRows!=0)
                    {
                        hasSetListLength = true;
                        this.locationRepeat = new List<int>();
                        for( int j=0; j < this.numCols*this.numRows;j++)
                        {
                            this.locationRepeat.Add(1);
                        }
                    }
                    // Titles that start with 'location' in any letter case are per-cell repeat
                    // counts, such as 'location 7: 2'.
                    if (title.Length>=8 && title.Substring(0, 8).ToLower() == "location")
                    {
                        MyProcessLocation(title, value);
                    }
                    if (title == "screen width")
                    {
                        this.windowWidth = Convert.ToInt32(value);
                        Console.WriteLine(title + " = " + value);
                    }
                    if (title == "screen height")
                    {
                        this.windowHeight = Convert.ToInt32(value);
                        Console.WriteLine(title + " = " + value);
                    }
                    // Any value other than yes hides the cursor.
                    if(title == "display cursor")
                    {
                        if (value.ToLower() == "yes")
                        {
                            this.Cursor = System.Windows.Input.Cursors.Hand;
                        }else
                        {
                            this.Cursor = System.Windows.Input.Cursors.None;
                        }

                        Console.WriteLine(title + " = " + value);
                    }
                    if (title == "dot pitch")
                    {
                        this.dotPitch = Convert.ToDouble(value);
                        Console.WriteLine(title + " = " + value);
                    }
                    if(title == "viewing distance")
                    {
                        this.viewingDistance = Convert.ToInt32(value);
                        Console.WriteLine(title + " = " + value);
                    }
                    Console.Write("aaa");
                }catch(Exception)
                {
                    System.Windows.MessageBox.Show("Load config file error at line (maybe)= " + (i + 1) + ". \nPlease make sure the file content is right.\nRead Crazy Search Instructions for reference.");
                    System.Windows.MessageBox.Show("Load config file error at line (maybe)= " + (i + 1) + ". Please make sure the file content is right.", "Error");
                    this.Close();
                    this.shutdown();
                }
            }
            int n = 10, m = 20;
            this.MyCalculatePointPositionXY(ref n,ref m,8);
            Console.Write("aaa");
        }

        /// <summary>
        /// Takes the text after the first eight characters of the title as a cell index and stores
        /// value as that cell's repeat count. Indices outside 0..9999 never match and are ignored.
        /// An index past the grid or a non-integer value is reported and shutdown is requested; a
        /// non-integer index throws out to the parser's catch.
        /// </summary>
        private void MyProcessLocation(string title,string value)
        {
            string nchar = title.Substring(8).Trim();
            for(int i=0;i<10000;i++)
            {
                if (System.Convert.ToInt32(nchar) == i)
                {
                    try {
                        this.locationRepeat[i] = System.Convert.ToInt32(value);
                    }catch(Exception)
                    {
                        System.Windows.MessageBox.Show("I think your Location info might wrong. Is it out of bound?\nMake max location is <= Row x Col - 1\nQuestions? Please read comments in config.txt file. ", "Error");
                        this.Close();
                        this.shutdown();
                    }
                }
            }
            
        }

        /// <summary>
        /// Visual angle in whole degrees for an offset and a viewing distance in the same unit.
        /// Example: 90 at 500 gives atan(0.18) = 10.2 degrees, returned as 10; the sign follows the
        /// sign of the offset.
        /// </summary>
        private int MyEccentricity(double distanceMM2Centre, double viewingDistance_)
        {
            return Convert.ToInt32( Math.Atan(distanceMM2Centre / viewingDistance_) / Math.PI * 180 );
        }

        /// <summary>
        /// Turns a row-major index into row and column offsets from the centre cell, negative above
        /// or to the left. Example: with 5 columns and 3 rows, location 8 is row 1, column 3,
        /// giving offsets 0 and 1.
        /// </summary>
        private void MyCalculatePointPositionXY(ref int posRow, ref int posCol,int location)
        {
            posRow = location / this.numCols;
            posCol = location - posRow * this.numCols;

            posRow = posRow - this.numRows / 2;
            posCol = posCol - this.numCols / 2;

        }

        /// <summary>
        /// Scales cell offsets to pixel offsets by the cell pitch; an offset of 1 with grid 350 and
        /// gap 10 gives 360 pixels.
        /// </summary>
        private void MyConvertPointPositionXY2ScreenLocation(ref int pointRow, ref int pointCol,int posRow,int posCol)
        {
            pointRow = (grid + this.objectGap) * posRow;
            pointCol = (grid + this.objectGap) * posCol;
        }
    }
}
