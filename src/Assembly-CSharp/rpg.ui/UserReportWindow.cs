/*
 * Collects a player's feedback report and sends it through Unity Cloud User Reporting, along with
 * a category, an optional screenshot, the log and the save data. The static entry point creates
 * the window, stores the caller's input and callbacks, and opens it. Opening asks the client for a
 * new report; its asynchronous callback stores the report and captures a screenshot if that toggle
 * is on. Submit checks the three text fields, fills in the report and uploads it while a slider
 * shows progress. Update runs the reporting updater every frame and counts down to destroying the
 * window once a result message has been shown.
 */
using System;
using pellavel;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class UserReportWindow : Window
    {
        [SerializeField] private InputField    _Subject;
        [SerializeField] private InputField    _Description;
        [SerializeField] private InputField    _Email;
        [SerializeField] private Toggle        _TypeBug;
        [SerializeField] private Toggle        _TypeSuggestion;
        [SerializeField] private Toggle        _TypePerfomance;
        [SerializeField] private Toggle        _AttachScreenshot;
        [SerializeField] private Toggle        _AttachLog;
        [SerializeField] private Toggle        _AttachSave;
        [SerializeField] private Image         _ScreenshotIcon;
        [SerializeField] private GameObject    _MainObject;
        [SerializeField] private GameObject    _SubmitProgressObject;
        [SerializeField] private Text          _SubmitProgressText;
        [SerializeField] private Slider        _SubmitProgressSlider;
        [SerializeField] private GameObject    _ErrorObject;

        private bool                           m_onCreateReport;
        /// <summary>
        /// Set when the first submit starts and never cleared here, so later Submit presses do
        /// nothing for the life of this window.
        /// </summary>
        private bool                           m_onSubmit;
        /// <summary>
        /// Stays null until the client's CreateUserReport callback runs, and is set back to null on
        /// close. Submit and the screenshot code do nothing while it is null.
        /// </summary>
        private UserReport                     m_report;
        private UnityUserReportingUpdater      m_userReportingUpdater;
        private Action                         m_prepareToTakeScreenshotCallback;
        private Action                         m_afterScreenshotTakenCallback;
        private Action                         m_finishedCallback;
        private IInputActions                  m_input;
        /// <summary>
        /// Seconds left before the window destroys itself after a send finishes. Zero or less means
        /// no countdown is running, and the cancel input is checked instead.
        /// </summary>
        private float                          m_closeCountdown;

        private const int                      SCREENSHOT_WIDTH    = 1024;
        /// <summary>
        /// Indexed by the category toggles in SubmitReport: the bug toggle uses 0, the suggestion
        /// toggle 1 and the third toggle 2.
        /// </summary>
        private static readonly string[]       REPORT_TYPES        = new string[] { "bug", "suggestion", "perfomance_issue" };
        private const float                    ERROR_DISPLAY_TIME  = 2.0f;
        private const float                    OK_DISPLAY_TIME     = 1.0f;


        public static void ShowReportWindow(IInputActions input, Action prepareToTakeScreenshot, Action afterScreenshotTaken, Action finished)
        {
            // If no window comes back, nothing is stored and no callback ever fires, including the
            // finished one.
            var w = ObjectCreator.CreateUserReportWindow();
            if (!w)
                return;

            w.m_input = input;
            w.m_prepareToTakeScreenshotCallback = prepareToTakeScreenshot;
            w.m_afterScreenshotTakenCallback    = afterScreenshotTaken;
            w.m_finishedCallback                = finished;

            w.OpenWindow();
        }

        protected override void Awake()
        {
            base.Awake();

            // The icon stays fully transparent until a screenshot is loaded, so the empty image
            // slot does not show.
            _ScreenshotIcon.color = new Color(0, 0, 0, 0);
            _AttachScreenshot.onValueChanged.AddListener(OnTakeScreenshotChanged);

            Localization.LocalizeUI(gameObject);

            // One updater is reused for the window's lifetime: Update resets and restarts it every
            // frame, and OnCloseWindow resets it.
            m_userReportingUpdater = new UnityUserReportingUpdater();

            UnityUserReporting.Configure();
        }

        protected override void OnOpenWindow()
        {
            // Screenshots left on the client from an earlier report are dropped, so the new report
            // starts with none.
            UnityUserReporting.CurrentClient.ClearScreenshots();
            UnityUserReporting.CurrentClient.IsSelfReporting = true;
            UnityUserReporting.CurrentClient.SendEventsToAnalytics = true;

            // The report arrives asynchronously, so pressing Submit before this callback runs does
            // nothing.
            UnityUserReporting.CurrentClient.CreateUserReport(delegate(UserReport report)
            {
                m_report = report;
                TakeScreenshotChecked();
            });
        }

        protected override void OnCloseWindow()
        {
            m_report = null;
            UnityUserReporting.CurrentClient.ClearScreenshots();
            m_userReportingUpdater.Reset();
            m_finishedCallback?.Invoke();
            StopAllCoroutines();
        }

        private void Update()
        {
            var dt = GameTime.realDeltaTime;

            ManualUpdate(dt);

            // For example, after a success the countdown starts at 1.0; at 60 frames per second it
            // reaches zero after about 60 frames and the window is destroyed. While the countdown
            // runs, the cancel input is not checked.
            if (m_closeCountdown > 0)
            {
                m_closeCountdown -= dt;
                if (m_closeCountdown <= 0)
                {
                    DestroyWindow();
                    return;
                }
            }
            else
            if (m_input.cancel.down)
            {
                DestroyWindow();
                return;
            }

            // The updater is reset and started again as a coroutine every frame, which runs the
            // reporting client's per-frame work.
            m_userReportingUpdater.Reset();
            StartCoroutine(m_userReportingUpdater);
        }

        private void DestroyWindow()
        {
            // CloseWindow runs first, so OnCloseWindow clears the report and invokes the finished
            // callback before the component is destroyed.
            CloseWindow();
            pellavel.unity.ObjectHelper.Destroy(this);
        }

        // UI events
        public void UI_Cancel()
        {
            DestroyWindow();
        }

        public void UI_Submit()
        {
            // Each check is stored before the combined test, so every empty field turns red at
            // once instead of only the first one.
            var c1 = Check(_Email);
            var c2 = Check(_Subject);
            var c3 = Check(_Description);
            if (c1 && c2 && c3)
                SubmitReport(m_report);
        }

        private bool Check(InputField field)
        {
            // Only null or empty text counts as missing; text made only of whitespace passes.
            var c = !string.IsNullOrEmpty(field.text);
            field.image.color = c ? Color.white : Color.red;
            return c;
        }

        private void SubmitReport(UserReport report)
        {
            // Besides blocking a second submit, this also ignores a submit that comes before the
            // report has arrived.
            if (m_onSubmit || report == null)
                return;

            m_onSubmit = true;

            // add attachment
            if (_AttachLog.isOn)
                report.Attachments.Add(new UserReportAttachment("quest_hunger_log.txt", "quest_hunger_log.txt", "text/plain", pellavel.utils.String.AsciiStringToBytes(pellavel.LOG.GetLog())));

            if (_AttachSave.isOn)
                report.Attachments.Add(new UserReportAttachment("quest_hunter_save", "quest_hunter_save", "text/plain", App.GetSaveData()));

            // Requests a screenshot now if the toggle is on and the report has none, for example
            // when the toggle was off when the report arrived.
            TakeScreenshotChecked();

            var type = "unknown";
            // Toggles are checked in the order bug, suggestion, third; the first one that is on
            // wins, and if none is on the category stays "unknown".
            if (_TypeBug.isOn)
                type = REPORT_TYPES[0];
            else
            if (_TypeSuggestion.isOn)
                type = REPORT_TYPES[1];
            else
            if (_TypePerfomance.isOn)
                type = REPORT_TYPES[2];

            // The category is written twice, once as a dimension and once as a field.
            report.Dimensions.Add(new UserReportNamedValue("Category", type));
            report.Fields.Add(new UserReportNamedValue("Category", type));
            report.Summary = _Subject.text;
            report.Fields.Add(new UserReportNamedValue
            {
                Name = "Description",
                Value = _Description.text
            });
            report.Fields.Add(new UserReportNamedValue
            {
                Name = "Email",
                Value = _Email.text
            });

            _SubmitProgressSlider.minValue      = 0.0f;
            _SubmitProgressSlider.maxValue      = 1.0f;
            _SubmitProgressSlider.value         = 0.0f;
            _SubmitProgressSlider.wholeNumbers  = false;
            _SubmitProgressText.text            = null;

            _SubmitProgressObject.SetActive(true);

            UnityUserReporting.CurrentClient.SendUserReport(report,
                delegate(float uploadProgress, float downloadProgress)
                {
                    // P0 formats the fraction as a whole percentage, so 0.456 is shown as about 46
                    // %, with spacing that depends on the culture.
                    _SubmitProgressText.text = $"{uploadProgress:P0}";
                    _SubmitProgressSlider.value = uploadProgress;
                },
                delegate (bool success, UserReport ur)
                {
                    if(success)
                    {
                        // The progress panel stays visible; once one second has passed, Update
                        // destroys the window.
                        m_closeCountdown = OK_DISPLAY_TIME;
                    }
                    else
                    {
                        // On failure the error panel replaces the progress panel for two seconds,
                        // then the window closes. No retry is possible because m_onSubmit stays
                        // set.
                        _SubmitProgressObject.SetActive(false);
                        _ErrorObject.SetActive(true);
                        m_closeCountdown = ERROR_DISPLAY_TIME;
                    }
                });
        }

        private void OnTakeScreenshotChanged(bool take)
        {
            UpdateScreenshot(take);
        }

        private void TakeScreenshotChecked()
        {
            // A screenshot is taken only when the report has none, so the calls from opening and
            // from submit do not add a second one.
            if(_AttachScreenshot.isOn && m_report != null)
            {
                if(m_report.Screenshots == null || m_report.Screenshots.Count == 0)
                    UpdateScreenshot(true);
            }
        }

        private void UpdateScreenshot(bool take)
        {
            if (m_report == null)
                return;

            // Unchecking the toggle removes screenshots from both the client and the report, and
            // hides the preview.
            if (take == false)
            {
                _ScreenshotIcon.sprite = null;
                _ScreenshotIcon.color = new Color(0, 0, 0, 0);

                UnityUserReporting.CurrentClient.ClearScreenshots();
                m_report.Screenshots?.Clear();

                return;
            }

            // Lets the caller prepare the scene before the capture; the matching after-callback
            // runs once the screenshot arrives.
            m_prepareToTakeScreenshotCallback?.Invoke();

            // Keeps the screen's aspect ratio at a fixed width: a 1920x1080 screen gives a ratio
            // of 0.5625, so the height is 1024 × 0.5625 = 576.
            var proportionalHeight = 1f * Screen.height / Screen.width;
            var height = (int) (SCREENSHOT_WIDTH * proportionalHeight);

            // The window's main content is hidden so it does not appear in the capture; the
            // screenshot callback shows it again.
            _MainObject.gameObject.SetActive(false);

            UnityUserReporting.CurrentClient.TakeScreenshot(
                SCREENSHOT_WIDTH,
                height,
                delegate(UserReportScreenshot s)
                {
                    m_report.Screenshots.Add(s);

                    _MainObject.gameObject.SetActive(true);

                    m_afterScreenshotTakenCallback?.Invoke();

                    // The screenshot comes as base64 text; it is decoded and loaded into a
                    // texture. LoadImage resizes the 1x1 placeholder texture to the image's size.
                    var bytes = Convert.FromBase64String(s.DataBase64);

                    var tex = new Texture2D(1, 1);
                    tex.LoadImage(bytes);

                    // The sprite covers the whole texture with its pivot at the centre, and
                    // preserveAspect keeps the preview from stretching.
                    _ScreenshotIcon.sprite          = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    _ScreenshotIcon.preserveAspect  = true;
                    _ScreenshotIcon.color           = Color.white;
                });
        }
    }
}
