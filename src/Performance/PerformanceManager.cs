/*
 * Measures how much frame time each game feature costs by switching features on and off and timing
 * play rounds. PerformanceManager keeps one flag per feature. Each setter changes the scene only
 * when the value differs, and each getter reports true while the component is disabled. A round
 * starts when the messenger reports that initialization completed and ends on a collision or when
 * the active suite's time limit passes; its result is the median frame delta. Without a suite,
 * results go into a five-entry history; with one, TestSuite hands out TestCase instances in order,
 * and each case pushes its flags through the setters before a restart.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Performance
{
    public class PerformanceManager : MonoBehaviour
    {
        /// <summary>
        /// Gates both frame sampling in Update and result handling in EndProfilingRound; RunTests
        /// sets it.
        /// </summary>
        public bool inUse;
        /// <summary>
        /// Consulted only when no suite is active: after a simple result is stored, a Restart is
        /// triggered so rounds run back to back.
        /// </summary>
        public bool autoRestart = false;

        /// <summary>
        /// Backing flags for the feature properties, all starting true; only the Update methods
        /// write them, after their equality check.
        /// </summary>
        private bool _gui = true;
        private bool _ground = true;
        private bool _franky = true;
        private bool _parallax = true;
        private bool _gradient = true;
        private bool _decorations = true;
        private bool _winds = true;
        private bool _coins = true;
        private bool _everyplay = true;

        /// <summary>
        /// Found by tag in Start and used by UpdateParallax, so parallax cannot be toggled before
        /// Start has run.
        /// </summary>
        private GameObject parallaxManager;
        /// <summary>
        /// True between StartProfilingRound and EndProfilingRound; Update samples frames only while
        /// it is set.
        /// </summary>
        private bool profiling;
        /// <summary>
        /// Null while running simple rounds; only RunTests assigns it.
        /// </summary>
        private TestSuite activeSuite;
        /// <summary>
        /// Sum of this round's frame deltas, compared against the suite's timeoutSeconds.
        /// </summary>
        private float totalSeconds = 0f;
        /// <summary>
        /// Every frame delta of the current round; sorted in place when the round ends so the
        /// median can be picked.
        /// </summary>
        private List<float> currentDeltas = new List<float>();
        /// <summary>
        /// Last five simple-round medians as millisecond strings with one decimal, oldest first.
        /// </summary>
        private LinkedList<string> simpleResultHistory = new LinkedList<string>();

        /// <summary>
        /// Each feature property reads through Possibly and writes through its Update method, so
        /// assigning an unchanged value causes no scene change.
        /// </summary>
        public bool gui
        {
            get { return Possibly(_gui); }
            set { UpdateGui(value); }
        }

        public bool ground
        {
            get { return Possibly(_ground); }
            set { UpdateGround(value); }
        }

        public bool franky
        {
            get { return Possibly(_franky); }
            set { UpdateFranky(value); }
        }

        public bool parallax
        {
            get { return Possibly(_parallax); }
            set { UpdateParallax(value); }
        }

        public bool gradient
        {
            get { return Possibly(_gradient); }
            set { UpdateGradient(value); }
        }

        public bool decorations
        {
            get { return Possibly(_decorations); }
            set { UpdateDecorations(value); }
        }

        public bool winds
        {
            get { return Possibly(_winds); }
            // Winds and coins share UpdatePoolable, passing their backing field by ref along with
            // the pool tag to switch.
            set { UpdatePoolable(value, ref _winds, "WindGenerator"); }
        }

        public bool coins
        {
            get { return Possibly(_coins); }
            set { UpdatePoolable(value, ref _coins, "Coin"); }
        }

        public bool everyplay
        {
            get { return Possibly(_everyplay); }
            set { UpdateEveryplay(value); }
        }

        /// <summary>
        /// Subscribes the round handlers and caches the parallax object; Destroy removes the same
        /// subscriptions.
        /// </summary>
        public void Start()
        {
            State.Messenger.initializationCompleted += StartProfilingRound;
            State.Messenger.collided += EndProfilingRound;
            parallaxManager = GameObject.FindGameObjectWithTag("ParallaxManager");
        }

        /// <summary>
        /// Removes the handlers Start added so the messenger no longer calls into this component.
        /// </summary>
        public void Destroy()
        {
            State.Messenger.initializationCompleted -= StartProfilingRound;
            State.Messenger.collided -= EndProfilingRound;
        }

        /// <summary>
        /// Returns true for any flag while the component is disabled, so a disabled manager reports
        /// every feature as on; otherwise returns the stored flag.
        /// </summary>
        private bool Possibly(bool value)
        {
            if (!this.enabled)
            {
                return true;
            }
            return value;
        }

        public void Update()
        {
            // Nothing is sampled unless inUse is set and a round is running.
            if (!inUse || !profiling)
            {
                return;
            }

            currentDeltas.Add(Time.deltaTime);
            totalSeconds += Time.deltaTime;
            // A null suite means no time limit here; a suite built without TestLengthSeconds keeps
            // float.MaxValue, which summed deltas cannot reach.
            if (activeSuite != null && totalSeconds >= activeSuite.timeoutSeconds)
            {
                EndProfilingRound();
            }
        }

        /// <summary>
        /// Resets timing for a fresh round; the messenger calls it when initialization completes.
        /// </summary>
        private void StartProfilingRound()
        {
            profiling = true;
            totalSeconds = 0f;
            currentDeltas.Clear();
        }

        /// <summary>
        /// Ends a round on a collision or on timeout. profiling is cleared even when inUse is
        /// false, so Update stops sampling either way.
        /// </summary>
        private void EndProfilingRound()
        {
            profiling = false;
            if (!inUse) return;

            currentDeltas.Sort();
            // Sorting and then taking index Count / 2 gives the median; for an even count it takes
            // the upper middle value, e.g. 0.016, 0.017, 0.020, 0.033 gives index 2, which is
            // 0.020.
            float result = currentDeltas[currentDeltas.Count / 2];
            if (SingletonManager.debug)
            {
                Debug.Log("Took delta " + result + " from " + currentDeltas.Count + " values with min " + currentDeltas[0] + " and max " + currentDeltas[currentDeltas.Count - 1]);
            }
            if (activeSuite == null)
            {
                // Stored in milliseconds rounded to one decimal: a median of 0.01667 s becomes
                // "16.7".
                simpleResultHistory.AddLast(System.Math.Round(result * 1000, 1).ToString());
                // Keeps only the five newest entries by dropping the oldest.
                if (simpleResultHistory.Count > 5)
                {
                    simpleResultHistory.RemoveFirst();
                }
                if (autoRestart)
                {
                    SingletonManager.StateManager.TriggerEvent(State.GameEventType.Restart);
                }
                return;
            }

            // The suite ignores a second result for the same run, so a round that ends twice is
            // recorded once.
            activeSuite.StoreResult(result);
            // After the last run of the last pass, nothing restarts and the full table is logged
            // when debug is on.
            if (activeSuite.HasNext())
            {
                StartNextTest();
            }
            else if (SingletonManager.debug)
            {
                Debug.Log("Test Results:\n" + activeSuite.Results());
            }
        }

        /// <summary>
        /// Advances the suite, applies that case's flags, then triggers a Restart; the round itself
        /// begins when the messenger next reports initialization completed.
        /// </summary>
        private void StartNextTest()
        {
            TestCase current = activeSuite.Next();
            current.Apply(this);
            SingletonManager.StateManager.TriggerEvent(State.GameEventType.Restart);
        }

        /// <summary>
        /// Draws two rows of feature toggles. Each toggle reads the current property and assigns it
        /// back, so only a changed checkbox does scene work in the setter. Everyplay has no toggle
        /// here.
        /// </summary>
        public void RenderDebugGUI()
        {
            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            SingletonManager.Performance.ground = GUILayout.Toggle(SingletonManager.Performance.ground, "Ground");
            SingletonManager.Performance.franky = GUILayout.Toggle(SingletonManager.Performance.franky, "Franky");
            this.parallax = GUILayout.Toggle(SingletonManager.Performance.parallax, "Parallax");
            this.gradient = GUILayout.Toggle(SingletonManager.Performance.gradient, "Gradient");
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            SingletonManager.Performance.winds = GUILayout.Toggle(SingletonManager.Performance.winds, "Winds");
            SingletonManager.Performance.decorations = GUILayout.Toggle(SingletonManager.Performance.decorations, "Decorations");
            SingletonManager.Performance.coins = GUILayout.Toggle(SingletonManager.Performance.coins, "Coins");
            SingletonManager.Performance.gui = GUILayout.Toggle(SingletonManager.Performance.gui, "GUI");
            GUILayout.EndHorizontal();
            GUILayout.Space(10);
        }

        /// <summary>
        /// Scans every loaded GameObject and switches renderer and collider together on those in
        /// the Ground layer, so disabled ground also stops colliding.
        /// </summary>
        private void UpdateGround(bool value)
        {
            if (_ground == value)
            {
                return;
            }
            _ground = value;
            GameObject[] objects = (GameObject[])GameObject.FindObjectsOfType(typeof(GameObject));
            foreach (GameObject gameObject in objects)
            {
                if (gameObject.layer == LayerMask.NameToLayer("Ground"))
                {
                    gameObject.renderer.enabled = value;
                    gameObject.collider.enabled = value;
                }
            }
        }

        /// <summary>
        /// Switches the renderers of the main camera's direct children. While they are on, the
        /// camera clears only depth and those children form the background; while they are off, it
        /// clears to the skybox instead.
        /// </summary>
        private void UpdateGradient(bool value)
        {
            if (_gradient == value)
            {
                return;
            }
            _gradient = value;
            Camera mainCamera = SingletonManager.MainCamera;
            for (int i = 0; i < mainCamera.transform.childCount; i++)
            {
                Transform child = mainCamera.transform.GetChild(i);
                child.gameObject.renderer.enabled = value;
            }
            if (value)
            {
                mainCamera.clearFlags = CameraClearFlags.Depth;
            }
            else
            {
                mainCamera.clearFlags = CameraClearFlags.Skybox;
            }
        }

        /// <summary>
        /// Franky's flag takes effect through a game restart rather than a direct scene change.
        /// </summary>
        private void UpdateFranky(bool value)
        {
            if (_franky == value)
            {
                return;
            }
            _franky = value;
            SingletonManager.StateManager.TriggerEvent(State.GameEventType.Restart);
        }

        /// <summary>
        /// Starts or stops the ParallaxManager2 component before changing the object's active
        /// state.
        /// </summary>
        private void UpdateParallax(bool value)
        {
            if (_parallax == value)
            {
                return;
            }
            _parallax = value;
            if (value)
            {
                parallaxManager.GetComponent<ParallaxManager2>().Start();
            }
            else
            {
                parallaxManager.GetComponent<ParallaxManager2>().Stop();
            }
            parallaxManager.SetActive(value);
        }

        /// <summary>
        /// Turning the flag off ends the current Everyplay game before the flag is cleared; turning
        /// it on only sets the flag.
        /// </summary>
        private void UpdateEveryplay(bool value)
        {
            if (_everyplay == value)
            {
                return;
            }

            if (value)
            {
                _everyplay = true;
            }
            else
            {
                EveryplayWrapper.EndGame();
                _everyplay = false;
            }
        }

        /// <summary>
        /// Re-shows the gameplay view after the flag changes.
        /// </summary>
        private void UpdateGui(bool value)
        {
            if (_gui == value)
            {
                return;
            }
            _gui = value;
            SingletonManager.StateManager.MenuManager.ShowView(MenuManager.View.Gameplay);
        }

        /// <summary>
        /// Switches only the renderers of objects tagged Decoration at the moment of the call.
        /// </summary>
        private void UpdateDecorations(bool value)
        {
            if (_decorations == value)
            {
                return;
            }
            _decorations = value;
            GameObject[] decorations = GameObject.FindGameObjectsWithTag("Decoration");
            foreach (GameObject decoration in decorations)
            {
                decoration.renderer.enabled = value;
            }
        }

        /// <summary>
        /// The ref parameter lets one method update either backing field before the pool manager
        /// enables or disables objects with that tag.
        /// </summary>
        private void UpdatePoolable(bool value, ref bool field, string poolableTag)
        {
            if (field == value)
            {
                return;
            }
            field = value;
            SingletonManager.PoolManager.EnableByTag(poolableTag, value);
        }

        /// <summary>
        /// Builds a default suite and starts it: ten cases, each repeated five times for 50 runs,
        /// with each round capped at 30 seconds. WarmUp and All both keep every feature on, and
        /// each other case turns off one feature. TestCase has no winds flag, so winds keep their
        /// current state.
        /// </summary>
        public void RunTests()
        {
            // gui is switched off before the first case is applied; inUse enables sampling for
            // every round that follows.
            gui = false;
            inUse = true;
            activeSuite = TestSuite.Named("Default")
                .Add(TestCase.Named("WarmUp"))
                .Add(TestCase.Named("All"))
                .Add(TestCase.Named("-ground").DisableGround())
                .Add(TestCase.Named("-franky").DisableFranky())
                .Add(TestCase.Named("-parallax").DisableParallax())
                .Add(TestCase.Named("-gradient").DisableGradient())
                .Add(TestCase.Named("-decorations").DisableDecorations())
                .Add(TestCase.Named("-coins").DisableCoins())
                .Add(TestCase.Named("-gui").DisableGui())
                .Add(TestCase.Named("-everyplay").DisableEveryplay())
                .RepeatingTimes(5)
                .TestLengthSeconds(30f)
                .Build();
            StartNextTest();
        }
    }

    /// <summary>
    /// A named set of feature flags built through Builder and pushed onto a PerformanceManager by
    /// Apply.
    /// </summary>
    public class TestCase
    {
        public class Builder
        {
            private string name;
            private bool ground, franky, parallax, gradient, decorations, coins, everyplay, gui;

            /// <summary>
            /// A new builder starts with every feature enabled, so the Disable calls describe only
            /// what a case removes.
            /// </summary>
            internal Builder(string name)
            {
                this.name = name;
                EnableAll();
            }

            /// <summary>
            /// Copies the builder's current flags, so later builder calls do not change a case
            /// already built.
            /// </summary>
            internal TestCase Build()
            {
                return new TestCase()
                {
                    name = name,
                    coins = coins,
                    decorations = decorations,
                    franky = franky,
                    gradient = gradient,
                    ground = ground,
                    parallax = parallax,
                    everyplay = everyplay,
                    gui = gui
                };
            }

            internal Builder EnableAll()
            {
                ground = true;
                franky = true;
                parallax = true;
                gradient = true;
                decorations = true;
                coins = true;
                everyplay = true;
                gui = true;
                return this;
            }

            /// <summary>
            /// Clears every flag at once, the opposite of EnableAll.
            /// </summary>
            internal Builder DisableAll()
            {
                ground = false;
                franky = false;
                parallax = false;
                gradient = false;
                decorations = false;
                coins = false;
                everyplay = false;
                gui = false;
                return this;
            }

            internal Builder DisableGround()
            {
                ground = false;
                return this;
            }

            internal Builder DisableFranky()
            {
                franky = false;
                return this;
            }

            internal Builder DisableParallax()
            {
                parallax = false;
                return this;
            }

            internal Builder DisableGradient()
            {
                gradient = false;
                return this;
            }

            internal Builder DisableDecorations()
            {
                decorations = false;
                return this;
            }

            internal Builder DisableCoins()
            {
                coins = false;
                return this;
            }

            internal Builder DisableEveryplay()
            {
                everyplay = false;
                return this;
            }

            internal Builder DisableGui()
            {
                gui = false;
                return this;
            }
        }

        /// <summary>
        /// Flags that Apply assigns; there is no winds flag, so Apply leaves winds as they are.
        /// </summary>
        private bool ground, franky, parallax, gradient, decorations, coins, everyplay, gui;

        public string name { get; private set; }

        public static Builder Named(string name)
        {
            return new Builder(name);
        }

        /// <summary>
        /// Assigns each flag through the PerformanceManager setters, which skip unchanged values; a
        /// franky change triggers a restart of its own.
        /// </summary>
        public void Apply(PerformanceManager performanceManager)
        {
            if (SingletonManager.debug)
            {
                Debug.Log("Applying " + name + " franky " + franky);
            }
            performanceManager.ground = ground;
            performanceManager.franky = franky;
            performanceManager.parallax = parallax;
            performanceManager.gradient = gradient;
            performanceManager.decorations = decorations;
            performanceManager.coins = coins;
            performanceManager.everyplay = everyplay;
            performanceManager.gui = gui;
        }
    }

    /// <summary>
    /// An ordered list of cases run repeatCount times, collecting one median per run into a list
    /// for each case.
    /// </summary>
    public class TestSuite
    {
        public class Builder
        {
            private string name;
            private List<TestCase> testCases = new List<TestCase>();
            /// <summary>
            /// Defaults: one pass and no time limit that elapsed time can reach.
            /// </summary>
            private int repeatCount = 1;
            private float timeoutSeconds = float.MaxValue;

            internal Builder(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Gives its own case list to the suite, then builds the result lists and the planned
            /// total.
            /// </summary>
            internal TestSuite Build()
            {
                TestSuite testSuite = new TestSuite()
                {
                    name = name,
                    testCases = testCases,
                    repeatCount = repeatCount,
                    timeoutSeconds = timeoutSeconds
                };
                testSuite.Initialize();
                return testSuite;
            }

            /// <summary>
            /// Builds the case immediately, so each Add stores a separate TestCase instance even
            /// when names repeat.
            /// </summary>
            public Builder Add(TestCase.Builder testCaseBuilder)
            {
                testCases.Add(testCaseBuilder.Build());
                return this;
            }

            public Builder RepeatingTimes(int times)
            {
                repeatCount = times;
                return this;
            }

            public Builder TestLengthSeconds(float seconds)
            {
                timeoutSeconds = seconds;
                return this;
            }
        }

        public string name { get; private set; }
        public float progress { get; private set; }
        public float timeoutSeconds { get; private set; }
        /// <summary>
        /// True once a result has been stored for every planned run.
        /// </summary>
        public bool completed { get { return count == total; } }

        private List<TestCase> testCases;
        /// <summary>
        /// Starts at -1, so current is null until Next hands out a case.
        /// </summary>
        private int index = -1;
        /// <summary>
        /// Passes remaining, including the current one; Next decrements it when the index wraps.
        /// </summary>
        private int repeatCount;
        /// <summary>
        /// Keyed by TestCase instance; each case keeps its medians in run order.
        /// </summary>
        private Dictionary<TestCase, List<float>> testCaseToResults;
        private int count;
        private int total;
        /// <summary>
        /// Set by StoreResult and cleared by Next, which allows one result per case handed out.
        /// </summary>
        private bool resultStored;

        private void Initialize()
        {
            testCaseToResults = new Dictionary<TestCase, List<float>>();
            foreach (TestCase testCase in testCases)
            {
                testCaseToResults.Add(testCase, new List<float>());
            }
            // Planned number of runs, e.g. 10 cases times 5 repeats gives 50.
            total = testCases.Count * repeatCount;
        }

        public static Builder Named(string name)
        {
            return new Builder(name);
        }

        /// <summary>
        /// True while the current pass has cases left or another pass remains. With 10 cases and
        /// repeatCount 5, it returns false only at index 9 once repeatCount is 1, which is after 50
        /// runs.
        /// </summary>
        public bool HasNext()
        {
            return index < (testCases.Count - 1) || repeatCount > 1;
        }

        /// <summary>
        /// Moves to the next case, wrapping to index 0 and using up a pass when it steps past the
        /// end of the list. progress is the fraction of runs finished before this one: with 10 of
        /// 50 stored, it is 0.2.
        /// </summary>
        public TestCase Next()
        {
            index++;
            resultStored = false;
            progress = (float)count / (float)total;
            if (index == testCases.Count)
            {
                repeatCount--;
                index = 0;
            }
            return current;
        }

        public TestCase current
        {
            get
            {
                if (index < 0)
                {
                    return null;
                }
                return testCases[index];
            }
        }

        /// <summary>
        /// Ignores any call after the first for the same run, then counts the run and appends the
        /// median to that case's list.
        /// </summary>
        public void StoreResult(float result)
        {
            if (resultStored) return;

            resultStored = true;
            count++;
            testCaseToResults[current].Add(result);
            if (SingletonManager.debug)
            {
                Debug.Log("Result for " + current.name + ": " + System.Math.Round(result * 1000, 1) + " ms");
            }
        }

        /// <summary>
        /// Builds one line per case: its name followed by each stored median in milliseconds with
        /// one decimal, all tab separated.
        /// </summary>
        public string Results()
        {
            StringBuilder builder = new StringBuilder();
            foreach (var pair in testCaseToResults) {
                builder.Append(pair.Key.name);
                builder.Append("\t");
                foreach (float result in pair.Value)
                {
                    builder.Append(System.Math.Round(result * 1000, 1)); // in ms
                    builder.Append("\t");
                }
                builder.Append("\n");
            }

            return builder.ToString();
        }
    }
}
