using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Media;
using Android.Speech.Tts;
using Android.Text;

using Xamarin.InAppBilling;

namespace TinnSleepAid
{
    /// <summary>
    /// Handling orientation and screen-size changes here keeps the activity alive through rotation,
    /// so playback and the cancellation source are not lost.
    /// </summary>
    [Activity(Label = "Tinnitus Sleeping Aid", MainLauncher = true, Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MainActivity : Activity, AdapterView.IOnItemSelectedListener, AdapterView.IOnItemClickListener
    {
        // declarations for audio wave output
        private const int sampleRate = 20000;					// speed of output in samples per second (the higher the number, the higher pitched the sound we hear.
        /// <summary>
        /// This sets the length of the tuning test tone in seconds.
        /// </summary>
        private const int playDuration = 900;					// duration of the wave in seconds
        /// <summary>
        /// This is the peak amplitude for 16-bit PCM. It is scaled down by the 0..1 volume factor.
        /// </summary>
        private const int volume = 32767;						// how loud is the wave out put (limited to between zero and 32,767) 
        /// <summary>
        /// This value is recomputed before each render, so the initializer is only a starting
        /// value.
        /// </summary>
        private int numSamples = sampleRate * playDuration;		// total samples or rate at which sound if outputted, times the total duration.
        private int bufferSize;									// size of the buffer holding the wave outpu
        private short[] soundBuffer;							// array data type for the wave output
        private AudioTrack audioTrack;							// audio tracking device that will read the output buffer and output the data to speakers.
        private Random rand = new Random();					// startup random data.
        private CancellationTokenSource cts;					// token used if application is closed down fast before a play is finished.

        public MainActivity()
        {
        }

         protected override void OnCreate(Bundle bundle)
         {
             // Billing setup is started before the layout is set. Its connection callback later
             // touches the spinner and list views, which must exist by the time it fires.
             StartSetup();
             base.OnCreate(bundle);

             // Set our view from the "main" layout resource
             SetContentView(Resource.Layout.Main);                                      // Main.axml
             _productSpinner = FindViewById<Spinner>(Resource.Id.productList);
             _buyButton = FindViewById<Button>(Resource.Id.buyProductButton);
             _lvPurchasedItems = FindViewById<ListView>(Resource.Id.listPurchasedItems); // donation thanks

             //Wire up the button click events
             _buyButton.Click += delegate
             {
                 if (_selectedProduct != null)
                 {
                     _serviceConnection.BillingHandler.BuyProduct(_selectedProduct);
                 }
             };

             //This will occur if the user wants to delete their in-app purchase.
             _lvPurchasedItems.OnItemClickListener = this;

            //Wire up the product selector
             _productSpinner.Enabled = false;
             _productSpinner.OnItemSelectedListener = this;
             _products = new List<Product>();

            // Gets a handle to the main layout items.
            Button btnStart = FindViewById<Button>(Resource.Id.btnStart);
            Button btnFind = FindViewById<Button>(Resource.Id.btnFind);
            Button btnSet = FindViewById<Button>(Resource.Id.btnSet);
            Button btnStartTest = FindViewById<Button>(Resource.Id.btnStartTest);

            CheckBox whiteNoise = FindViewById<CheckBox>(Resource.Id.whiteNoise);

            SeekBar Frequency_SeekBar = FindViewById<SeekBar>(Resource.Id.Frequency_SeekBar);
            TextView Frequency_TextView = FindViewById<TextView>(Resource.Id.Frequency_TextView);

            SeekBar Volume_SeekBar = FindViewById<SeekBar>(Resource.Id.Volume_SeekBar);
            TextView Volume_TextView = FindViewById<TextView>(Resource.Id.Volume_TextView);

            Frequency_SeekBar.ProgressChanged += (sender, e) =>
            {
                Frequency_TextView.Text = Frequency_SeekBar.Progress.ToString();
            };

            Volume_SeekBar.ProgressChanged += (sender, e) =>
            {
                Volume_TextView.Text = Volume_SeekBar.Progress.ToString();
            };

            Button donate = FindViewById<Button>(Resource.Id.donate);
            Button btnDoneDonation = FindViewById<Button>(Resource.Id.doneDonation);

            EditText frequency = FindViewById<EditText>(Resource.Id.Frequency);
            EditText volume = FindViewById<EditText>(Resource.Id.Volume);
            EditText duration = FindViewById<EditText>(Resource.Id.Duration);

            ProgressBar pBar = FindViewById<ProgressBar>(Resource.Id.Progress_Bar);

            pBar.Progress = 0;
            pBar.Max = 100;

            //----- Events -----//
            btnStart.Click += delegate
            {
                StartStop();
            };

            whiteNoise.Click += delegate
            {
                whiteNoiseClicked();
            };

            btnFind.Click += delegate
            {
                findFrequency();
            };

            btnSet.Click += delegate
            {
                SetFreq();
            };

            btnStartTest.Click += (sender, e) =>
            {
                StartStopTest();
            };

            donate.Click += delegate
            {
                makeDonation();
            };

            btnDoneDonation.Click += delegate
            {
                doneDonation();
            };

            //Load Data from previous run if exits

            frequency.Text = LoadStringData("ToneFrequency");
            if(frequency.Text == "")
            {
                frequency.Text = "6000";
            }

            duration.Text = LoadStringData("ToneDuration");
            if (duration.Text == "")
            {
                duration.Text = "30";
            }

            string wNoise = LoadStringData("WhiteNoise");

            if(wNoise == "true")
            {
                whiteNoise.Checked = true;

                frequency.Enabled = false;

                volume.Text = LoadStringData("WhiteNoiseMaxVolume");
                if (volume.Text == "")
                {
                    volume.Text = "10";
                }
            }
            else
            {
               
                volume.Text = LoadStringData("ToneMaxVolume");
                if (volume.Text == "")
                {
                    volume.Text = "50";
                }
            }

            frequency.TextChanged += delegate
            {
                frequencyChanged();
            };

            volume.TextChanged += delegate
            {
                volumeChanged();
            };
         }

         protected override void OnDestroy()
         {
             StopTone();
             if (audioTrack != null)
             {
                 audioTrack.Release();
             }
             if (_serviceConnection != null)
             {
                 _serviceConnection.Disconnect();
             }
             base.OnDestroy();
         }

         protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
         {
             // This assumes StartSetup has already created _serviceConnection, which OnCreate
             // always does first.
             _serviceConnection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);
             UpdatePurchasedItems();
         }

        void LoadPurchasedItems()
        {
            var items = _serviceConnection.BillingHandler.GetPurchases(ItemType.Product);
            _purchasesAdapter = new PurchaseAdapter(this, items);
            _lvPurchasedItems.Adapter = _purchasesAdapter;
        }

        /// <summary>
        /// The list is cleared and refilled, so items that are already shown appear once.
        /// </summary>
        void UpdatePurchasedItems()
        {
            var items = _serviceConnection.BillingHandler.GetPurchases(ItemType.Product);
            if (_purchasesAdapter != null)
            {
                _purchasesAdapter.Items.Clear();
                foreach (var p in items)
                {
                    _purchasesAdapter.Items.Add(p);
                }
                _purchasesAdapter.NotifyDataSetChanged();
            }
        }

        private Button _buyButton;
        private Spinner _productSpinner;
        private Product _selectedProduct;

        private IList<Product> _products;
        private InAppBillingServiceConnection _serviceConnection;

        
        private ListView _lvPurchasedItems;
        PurchaseAdapter _purchasesAdapter;

        async Task GetInventory()
        {
            // The SKU strings must match the products configured in the store. The result may be
            // null, which is handled below.
            _products = await _serviceConnection.BillingHandler.QueryInventoryAsync(new List<string>()
            {
                "donation_0.99",
                "donation_1.99",
                "donation_2.99",
                "donation_3.99",
                "donation_4.99"
            }, ItemType.Product);

            if (_products != null)
            {
                // The spinner stays disabled while no products come back. This keeps
                // OnItemSelected from indexing an empty list.
                _productSpinner.Enabled = _products.Count > 0;
                var productNames = _products.Select(p => p.Title).ToList();

                _productSpinner.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, productNames);
            }
        }

        public void StartSetup()
        {
            //Replace with your public key
            string key = Utilities.Security.Unify(new string[] { "YOUR_PUBLIC_KEY_PART_1", "YOUR_PUBLIC_KEY_PART_2", "YOUR_PUBLIC_KEY_PART_3", "YOUR_PUBLIC_KEY_PART_4" }, new int[] { 0, 1, 2, 3 });

            _serviceConnection = new InAppBillingServiceConnection(this, key);

            _serviceConnection.OnConnected += () =>
            {

                //Wire up the purchasing events.
                _serviceConnection.BillingHandler.OnGetProductsError += (responseCode, ownedItems) =>
                {
                //Probably try to connect again
                System.Console.WriteLine("Error getting products");
                };

                _serviceConnection.BillingHandler.OnInvalidOwnedItemsBundleReturned += (ownedItems) =>
                {
                //Use restore transactions if you've lost state locally.  Or just ignore if you're on top of it all.
                System.Console.WriteLine("Invalid owned items bundle returned");
                };

                _serviceConnection.BillingHandler.OnProductPurchasedError += (responseCode, sku)=> {
                //This is probably a user_cancelled
                System.Console.WriteLine ("Error purchasing item {0}", sku);
            };

                _serviceConnection.BillingHandler.OnPurchaseConsumedError += (responseCode, token) =>
                {
                //If you're not consuming your purchases, or wiping out purchase state, you don't need to worry about this.
                System.Console.WriteLine("Error consuming previous purchase");
                };

                _serviceConnection.BillingHandler.InAppBillingProcesingError += (message) =>
                {
                //Generic error, maybe try to connect again later
                System.Console.WriteLine("In app billing processing error {0}", message);
                };


                //Load inventory or available products
                GetInventory();

                //You don't need to run this in a task or anything
                LoadPurchasedItems();
            };

            _serviceConnection.Connect();

        }

        //Product Selector changed selection
        public void OnItemSelected(AdapterView parent, View view, int position, long id)
         {
             // The position maps straight onto _products because the spinner adapter was built
             // from _products in the same order.
             _selectedProduct = _products[position];
         }

         public void OnNothingSelected(AdapterView parent)
         {
         }

         //This allows the user to delete the item they'd previously purchased.
         //It is for example only and not meant for production
         public void OnItemClick(AdapterView parent, View view, int position, long id)
         {
             // The row view is cast to a TextView and its text is used as the product id. This
             // depends on PurchaseAdapter rendering each row that way.
             var productId = ((TextView)view).Text;

             var items = _purchasesAdapter.Items;

             var item = items.FirstOrDefault(p => p.ProductId == productId);

             if (item != null)
             {
                 bool consumed = _serviceConnection.BillingHandler.ConsumePurchase(item);
                 if (consumed)
                 {
                     _purchasesAdapter.Items.Remove(item);
                     _purchasesAdapter.NotifyDataSetChanged();
                 }
             }
         }

         private void findFrequency()
         {
            //stop the tone if playing
            StopTone();

            SeekBar Frequency_SeekBar = FindViewById<SeekBar>(Resource.Id.Frequency_SeekBar);
            SeekBar Volume_SeekBar = FindViewById<SeekBar>(Resource.Id.Volume_SeekBar);
            TextView Frequency_TextView = FindViewById<TextView>(Resource.Id.Frequency_TextView);
            TextView Volume_TextView = FindViewById<TextView>(Resource.Id.Volume_TextView);
            EditText frequency = FindViewById<EditText>(Resource.Id.Frequency);
            EditText volume = FindViewById<EditText>(Resource.Id.Volume);

            Button btnStart = FindViewById<Button>(Resource.Id.btnStart);

            btnStart.Text = "Start";

            Frequency_TextView.Text = frequency.Text;
            // Int32.Parse throws on non-numeric text. frequencyChanged only replaces empty text
            // and caps values above 10000.
            Frequency_SeekBar.Progress = Int32.Parse(frequency.Text);

            //override volume
            Volume_TextView.Text = volume.Text;
            Volume_SeekBar.Progress = Int32.Parse(volume.Text);

            //hide main layout
            RelativeLayout mainTop = FindViewById<RelativeLayout>(Resource.Id.topsection);
            mainTop.Visibility = ViewStates.Gone;
            LinearLayout mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);
            mainLayout.Visibility = ViewStates.Gone;

            CheckBox whiteNoise = FindViewById<CheckBox>(Resource.Id.whiteNoise);
            if (whiteNoise.Checked)
            {
                Frequency_SeekBar.Enabled = false;
                Frequency_TextView.Enabled = false;
            }
            else
            {
                Frequency_SeekBar.Enabled = true;
                Frequency_TextView.Enabled = true;
            }
        }

         private void makeDonation()
         {
             RelativeLayout mainTop = FindViewById<RelativeLayout>(Resource.Id.topsection);
             mainTop.Visibility = ViewStates.Gone;

             LinearLayout mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);
             mainLayout.Visibility = ViewStates.Gone;

             RelativeLayout donateLayout = FindViewById<RelativeLayout>(Resource.Id.donateLayout);
             donateLayout.Visibility = ViewStates.Gone;
         }

         private void doneDonation()
         {
             RelativeLayout mainTop = FindViewById<RelativeLayout>(Resource.Id.topsection);
             mainTop.Visibility = ViewStates.Visible;

             LinearLayout mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);
             mainLayout.Visibility = ViewStates.Visible;

             RelativeLayout donateLayout = FindViewById<RelativeLayout>(Resource.Id.donateLayout);
             donateLayout.Visibility = ViewStates.Visible;
         }

         private void StartStop()
         {
             // Gets a handle to the main layout items.
             EditText frequency = FindViewById<EditText>(Resource.Id.Frequency);
             EditText volume = FindViewById<EditText>(Resource.Id.Volume);
             EditText duration = FindViewById<EditText>(Resource.Id.Duration);

             Button btnStart = FindViewById<Button>(Resource.Id.btnStart);

             ProgressBar pBar = FindViewById<ProgressBar>(Resource.Id.Progress_Bar);

            CheckBox whiteNoise = FindViewById<CheckBox>(Resource.Id.whiteNoise);

            bool _whiteNoise;
            if(whiteNoise.Checked)
            {
                _whiteNoise = true;
            } 
            else
            {
                _whiteNoise = false;
            }

            // get values for various audio settings in text box in main view.
            double MaxVolume = Double.Parse(volume.Text) / 100;
            if (duration.Text == "")
            {
                duration.Text = "30";
            }
            // The duration field is in minutes and is converted to seconds here, so 30 becomes
            // 1800.
            int Duration = (Int32.Parse(duration.Text) * 60);
            int Freq = Int32.Parse(frequency.Text);
            // The button caption itself holds the play state, so the "Start" and "Stop" literals
            // must match everywhere.
            if (btnStart.Text == "Start")
            {
                btnStart.Text = ("Stop");
                PlayToneAsync(Freq, pBar, MaxVolume, Duration, _whiteNoise);
            }
            else
            {
                btnStart.Text = ("Start");
                StopTone();
            }

            // Settings are saved on both start and stop, so what was last entered survives to the
            // next run.
            SaveString("ToneFrequency", frequency.Text);
            SaveString("ToneDuration", duration.Text);

            if (whiteNoise.Checked)
            {
                SaveString("WhiteNoise", "true");
                SaveString("WhiteNoiseMaxVolume", volume.Text);
            }
            else
            {
                SaveString("WhiteNoise", "false");
                SaveString("ToneMaxVolume", volume.Text);
            }

        }//startstop()

        private void whiteNoiseClicked()
        {
            EditText frequency = FindViewById<EditText>(Resource.Id.Frequency);

            CheckBox whiteNoise = FindViewById<CheckBox>(Resource.Id.whiteNoise);

            EditText volume = FindViewById<EditText>(Resource.Id.Volume);

            if (whiteNoise.Checked)
            {
                frequency.Enabled = false;

                // If nothing was saved for this mode, LoadStringData returns an empty string. That
                // empty text then triggers volumeChanged, which puts in 30 or 80.
                volume.Text = LoadStringData("WhiteNoiseMaxVolume");
            }
            else
            {
                frequency.Enabled = true;

                volume.Text = LoadStringData("ToneMaxVolume");
            }
        }

        private void frequencyChanged()
        {
            EditText frequency = FindViewById<EditText>(Resource.Id.Frequency);

            // Empty text is replaced with "0" so that Parse does not throw. Setting Text fires
            // TextChanged again, which re-enters this method.
            if (frequency.Text == "")
            {
                frequency.Text = "0";
            }

            int val;
            val = Int32.Parse(frequency.Text);

            // Caps the frequency at 10000 Hz, which is half of the 20000 sample rate.
            if (val > 10000)
            {
                frequency.Text = "10000";
            }
        }

        private void volumeChanged()
        {
            EditText volume = FindViewById<EditText>(Resource.Id.Volume);
            CheckBox whiteNoise = FindViewById<CheckBox>(Resource.Id.whiteNoise);

            if (volume.Text == "")
            {
                if (whiteNoise.Checked)
                {
                    volume.Text = "30";
                }
                else
                {
                    volume.Text = "80";
                }
            }

            // Volume is clamped to 0..100. Reassigning Text re-fires this handler, and the clamped
            // value then passes both checks.
            if (Int32.Parse(volume.Text) > 100)
            {
                volume.Text = "100";
            }

            if (Int32.Parse(volume.Text) < 0)
            {
                volume.Text = "0";
            }
        }

        private void SaveString(string StringDataFileName, string stringData)
        {
            // Each setting is stored in its own private app file named by its key, and the file is
            // overwritten on every save.
            using (var streamWriter = new StreamWriter(OpenFileOutput(StringDataFileName, FileCreationMode.Private)))
            {
                streamWriter.Write(stringData);
            }
        }

        private string LoadStringData(string StringDataFileName)
        {
            try
            {
                // A missing file, or any other read error, gives an empty string. Callers treat
                // that as "use the default".
                using (var streamReader = new StreamReader(OpenFileInput(StringDataFileName)))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch
            {
                return "";
            }

        }

        private void SetFreq()
        {
            Button btnStartTest = FindViewById<Button>(Resource.Id.btnStartTest);

            TextView Frequency_TextView = FindViewById<TextView>(Resource.Id.Frequency_TextView);
            EditText frequency = FindViewById<EditText>(Resource.Id.Frequency);
            // Copies the tuned values back from the tuning labels, which mirror the seek bars,
            // into the main fields.
            frequency.Text = Frequency_TextView.Text;

            TextView Volume_TextView = FindViewById<TextView>(Resource.Id.Volume_TextView);
            EditText volume = FindViewById<EditText>(Resource.Id.Volume);
            volume.Text = Volume_TextView.Text;

            btnStartTest.Text = "Start";

            StopTone();

            //show main layout
            RelativeLayout mainTop = FindViewById<RelativeLayout>(Resource.Id.topsection);
            mainTop.Visibility = ViewStates.Visible;
            LinearLayout mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);
            mainLayout.Visibility = ViewStates.Visible;
        }

        public void StopTone()                              // called when application is closed before play was completed.
        {
            // Cancelling only asks the render loop to exit at its next check. Setting cts to null
            // lets the next play create a fresh source.
            if (cts != null)
            {
                cts.Cancel();
                cts = null;
            }
            ProgressBar pBar = FindViewById<ProgressBar>(Resource.Id.Progress_Bar);
            pBar.Progress = 0;
        }

        private void StartStopTest()
        {
            Button btnStartTest = FindViewById<Button>(Resource.Id.btnStartTest);
            TextView Frequency_TextView = FindViewById<TextView>(Resource.Id.Frequency_TextView);

            CheckBox whiteNoise = FindViewById<CheckBox>(Resource.Id.whiteNoise);

            bool _whiteNoise;
            if (whiteNoise.Checked)
            {
                _whiteNoise = true;
            }
            else
            {
                _whiteNoise = false;
            }

            // The test tone uses the fixed 900-second duration, not the user's duration setting.
            int Duration = playDuration;
            int Freq = Int32.Parse(Frequency_TextView.Text);
            if (btnStartTest.Text == "Start")
            {
                btnStartTest.Text = ("Stop");
                PlayTestToneAsync(Freq, Duration, _whiteNoise);
            }
            else
            {
                btnStartTest.Text = ("Start");
                StopTone();
            }
        }//startstop()

        public async void PlayToneAsync(double freq, ProgressBar progress, double maxVolume, int playDuration, bool whiteNoise)  // plays a tone asynchronously
        {
            // levels volume off as sound plays to fade in and out
            StopTone();                                                                     // cancels any running task so they aren't all running at once.
            // A new source is made for every play. The old one was cancelled by the StopTone call
            // just above.
            cts = new CancellationTokenSource();                                            // creates a cancellation token in case the main thread closes before task is finished.
            // The token is read here, as StopTone may set cts to null before the task starts.
            CancellationToken token = cts.Token;
            await Task.Run(() => RenderTone(freq, progress, token, maxVolume, playDuration, whiteNoise));
        }

        private async void PlayTestToneAsync(double freq, int playDuration, bool whiteNoise)  // plays a tone asynchronously
        {
            // levels volume off as sound plays to fade in and out
            StopTone();                                                                     // cancels any running task so they aren't all running at once.
            cts = new CancellationTokenSource();                                            // creates a cancellation token in case the main thread closes before task is finished.
            CancellationToken token = cts.Token;
            await Task.Run(() => RenderTestTone(freq, token, playDuration, whiteNoise));
        }

        private void RenderTone(double freq, ProgressBar progress, CancellationToken token, double maxVolume, int playDuration, bool whiteNoise)    // runs the tone as an asynchronous thread.
        {
            int index = 0;                                                                  // used to index through total samples cycling though wave outputs and setting the height of the wave higher or lower depending on where in the cycle we are.
            double sampleFreq = 0;                                                          // frequency of the current sample
            TuningFork();                                                                   // Set up the array and output buffers for the wave

            // This overwrites the field shared with RenderTestTone. At the 30-minute default, 1800 s
            // * 20000 = 36,000,000 samples. The int overflows once the duration exceeds about
            // 107,374 seconds, or roughly 29.8 hours.
            numSamples = playDuration * sampleRate;                                        // gets total number of samples to be used to determine time a wave plays.

            for (int i = 0; i < numSamples; i++)                                            // loops through all the stored work values in the soundbuffer adding on volume as it goes creating the wave form.
            {
                // Cancellation is checked only once per sample. A blocking AudioTrack.Write can
                // delay stopping by up to one buffer.
                if (token.IsCancellationRequested)                                          // if token cancel() command has been called (see StopTone(), user clicked the stop button on the view)
                {
                    // This runs on the worker thread, not the UI thread. Android view updates are
                    // meant to happen on the UI thread.
                    progress.Progress = 0;
                    return;
                }

                if (whiteNoise == true)
                {
                    // For noise, every sample takes a random frequency from 8000 to 8999 Hz and
                    // evaluates the sine at the current index. The result is a noise-like signal,
                    // not a tone. rand is shared by the worker threads.
                    sampleFreq = rand.Next(8000, 9000);
                }
                else
                {
                    sampleFreq = freq;
                }


                double wave = SineOsc(i, sampleFreq);
         
                // The fade is linear from full level at sample 0 down to near zero at the last
                // sample. With maxVolume 0.5, the halfway sample peaks at 32767 * 0.5 * 0.5, which
                // is about 8191. The product stays within short range only while maxVolume is at
                // most 1, which volumeChanged keeps by clamping the text to 0..100.
                wave = wave * volume * maxVolume * (1 - (((double)i / numSamples)));                    // fades the volume out over the length of the note  

                soundBuffer[index++] = (short)wave;											// converts double numbers into sound buffer numbers so that it can be pumped out through the speakers.

                // Flushes when the buffer fills and again on the last sample. A final partial
                // buffer writes only the samples filled, so nothing from the previous fill plays
                // after the fade.
                if (index == soundBuffer.Length || i == numSamples - 1)
                {
                    audioTrack.Write(soundBuffer, 0, index);					// outputs the wave to the speakers. SoundBuffer is read the top index to the bottom moving the speaker diaphram and making the sound. it loops as long as index.  The lower the sampling rate (see defn at top) the lower the sound. 
                    if (progress != null)
                    {
                        // The percentage reaches 99 on the last buffer, not 100, because i tops
                        // out at numSamples - 1.
                        progress.Progress = (int)((100L * i) / numSamples);                           // updates progress bar
                    }

                    index = 0;
                }
            }

        }

        private void RenderTestTone(double freq, CancellationToken token, int playDuration, bool whiteNoise)    // runs the tone as an asynchronous thread.
        {
            int index = 0;                                                                  // used to index through total samples cycling though wave outputs and setting the height of the wave higher or lower depending on where in the cycle we are.

            TuningFork();                                                                   // Set up the array and output buffers for the wave

            SeekBar Frequency_SeekBar = FindViewById<SeekBar>(Resource.Id.Frequency_SeekBar);
            SeekBar Volume_SeekBar = FindViewById<SeekBar>(Resource.Id.Volume_SeekBar);

            // With playDuration set to 900, the test tone runs 18,000,000 samples, which is 15
            // minutes at 20000 samples per second.
            numSamples = playDuration * sampleRate;                                        // gets total number of samples to be used to determine time a wave plays.


            double sampleFreq = 0;                                                          // frequency of the current sample
            double maxVolume = 0;

            for (int i = 0; i < numSamples; i++)                                            // loops through all the stored work values in the soundbuffer adding on volume as it goes creating the wave form.
            {
                if (token.IsCancellationRequested)                                          // if token cancel() command has been called (see StopTone(), user clicked the stop button on the view)
                {
                    return;
                }

                if (whiteNoise == true)
                {
                    sampleFreq = rand.Next(8000, 9000);
                }
                else
                {
                    // Reads the seek bar on every sample, so dragging it retunes the tone live.
                    // The phase is recomputed from the absolute sample index, so a change of
                    // frequency jumps the waveform and can click.
                    sampleFreq = Frequency_SeekBar.Progress;
                }

                maxVolume = ((double)Volume_SeekBar.Progress) / 100;

                double wave = SineOsc(i, sampleFreq);

                // This uses the same linear fade as RenderTone, but maxVolume is read from the
                // seek bar on every sample, so moving the slider changes loudness while the sound
                // plays.
                wave = wave * volume * maxVolume * (1 - (((double)i / numSamples)));                    // fades the volume out over the length of the note  

                soundBuffer[index++] = (short)wave;											// converts double numbers into sound buffer numbers so that it can be pumped out through the speakers.

                if (index == soundBuffer.Length || i == numSamples - 1)
                {
                    audioTrack.Write(soundBuffer, 0, index);					// outputs the wave to the speakers. SoundBuffer is read the top index to the bottom moving the speaker diaphram and making the sound. it loops as long as index.  The lower the sampling rate (see defn at top) the lower the sound. 

                    index = 0;
                }
            }

        }

        private double SineOsc(int sampIdx, double freq)
        {
            // Phase is computed from the absolute sample index rather than accumulated. For
            // example, at 6000 Hz and 20000 samples per second, sample 10 gives sin(2*pi*3), which
            // is 0. The result stays between -1 and 1.
            return Math.Sin(2 * Math.PI * freq * (sampIdx / (double)sampleRate));
        }

        private void TuningFork()                                                                       // sets up the wave form for test note.
        {
            // The buffer length in shorts equals the minimum size in bytes. The track is then
            // given twice that many bytes, which equals the size of the short array.
            bufferSize = AudioTrack.GetMinBufferSize(sampleRate, ChannelOut.Mono, Android.Media.Encoding.Pcm16bit);
            soundBuffer = new short[bufferSize];

            // A new AudioTrack is created on every play, and the previous one is released first.
            if (audioTrack != null)
            {
                audioTrack.Release();
            }
            audioTrack = new AudioTrack(global::Android.Media.Stream.Music, sampleRate, ChannelConfiguration.Mono, Android.Media.Encoding.Pcm16bit, bufferSize * 2, AudioTrackMode.Stream);
            audioTrack.Play();
        }


    }//Mainactivity
}
