/*
 * Drives a login window that offers two ways in: scanning a WeChat QR code, or a phone number plus
 * an SMS code. LoadImage fetches the QR image URL and hands its guid to Check, which polls on a
 * background task until the scan is confirmed. A scanned account with no phone moves the window to
 * the BindTel step, whose SMS login then carries the stored uid. Every network call runs off the
 * UI thread, so property writes are marshalled through the dispatcher. Both paths end in
 * SaveLoginSession, then Close(true).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using VELSAZO.Editor.Core;
using VELSAZO.Editor.Utils;
using VELSAZO.Editor.Windows;

namespace VELSAZO.Editor.ViewModels
{
    public class LoginViewModel
    {
        /// <summary>
        /// True while either TelNum or Code has a validation error; built at the end of the
        /// constructor, so it is null until then.
        /// </summary>
        public ReactiveProperty<bool> HasErrors { get; }

        /// <summary>
        /// Starts true, so the spinner shows until the first QR request finishes.
        /// </summary>
        public ReactiveProperty<bool> Loading { get; } = new ReactiveProperty<bool>(true);

        public ReactiveProperty<bool> ShowRefresh { get; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<string> Url { get; } = new ReactiveProperty<string>();

        /// <summary>
        /// The current screen; ShowWechatLogin, ShowTelLogin, Back and the poll loop switch it.
        /// </summary>
        public ReactiveProperty<LoginStep> Step { get; } = new ReactiveProperty<LoginStep>(LoginStep.Tel);

        [Required(ErrorMessage = "必填")]
        [RegularExpression(@"^1\d{10}$", ErrorMessage = "手机号码格式错误")]
        public ReactiveProperty<string> TelNum { get; } = new ReactiveProperty<string>(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe | ReactivePropertyMode.IgnoreInitialValidationError);

        [Required(ErrorMessage = "必填")]
        public ReactiveProperty<string> Code { get; } = new ReactiveProperty<string>(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe | ReactivePropertyMode.IgnoreInitialValidationError);

        /// <summary>
        /// Button label; the countdown in GetCodeAsync replaces it with the seconds left, and the
        /// 60 second token callback sets it back.
        /// </summary>
        public ReactiveProperty<string> GetCodeText { get; } = new ReactiveProperty<string>("发送验证码");

        /// <summary>
        /// Gates GetCodeCommand (built from it in the constructor), so the button stays disabled
        /// while the number is blank or invalid, and during the countdown.
        /// </summary>
        public ReactiveProperty<bool> CanGetCode { get; } = new ReactiveProperty<bool>(false);



        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public AsyncReactiveCommand RefreshQrCommand { get; } = new AsyncReactiveCommand();

        public AsyncReactiveCommand ShowWechatLoginCommand { get; } = new AsyncReactiveCommand();

        public ReactiveCommand ShowTelLoginCommand { get; } = new ReactiveCommand();

        public ReactiveCommand BackCommand { get; } = new ReactiveCommand();

        public AsyncReactiveCommand GetCodeCommand { get; }

        public AsyncReactiveCommand LoginCommand { get; } = new AsyncReactiveCommand();

        public LoginViewModel()
        {
            CloseCommand.Subscribe(() => Close(false));

            LoginCommand.Subscribe(() => LoginAsync());

            RefreshQrCommand.Subscribe(() => RefreshQrAsync());

            ShowWechatLoginCommand.Subscribe(() => ShowWechatLoginAsync());

            ShowTelLoginCommand.Subscribe(() => ShowTelLogin());

            GetCodeCommand = CanGetCode.ToAsyncReactiveCommand().WithSubscribe(() => GetCodeAsync());

            BackCommand.Subscribe(() => Back());

            // The button enables only for a non-blank number that also passes the attributes
            // above.
            TelNum.Subscribe(s => CanGetCode.Value = !string.IsNullOrWhiteSpace(s) && !TelNum.HasErrors);

            TelNum.SetValidateAttribute(() => TelNum);
            Code.SetValidateAttribute(() => Code);
            // Because both properties ignore the initial validation error, empty fields show no
            // error until LoginAsync forces validation.
            HasErrors = new[] { TelNum.ObserveHasErrors, Code.ObserveHasErrors }.CombineLatest(x => x.Any(y => y)).ToReactiveProperty();
        }

        private void Close(bool dialogResult)
        {
            // Looks up the open LoginWindow, so this view model never needs a reference to its
            // window; if none is open, nothing happens.
            var login = Application.Current.Windows.OfType<LoginWindow>().FirstOrDefault();
            if (login != null)
            {
                login.DialogResult = dialogResult;
            }
            login?.Close();
        }

        /// <summary>
        /// Owned by the newest Check call; replacing it cancels the previous poll loop.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Set only when a scan leads to BindTel, so Back can return to the screen the user came
        /// from.
        /// </summary>
        private LoginStep PreStep;

        private async Task RefreshQrAsync()
        {
            // Runs LoadImage on a pool thread, since it blocks on the HTTP call and on
            // Dispatcher.Invoke.
            await Task.Factory.StartNew(() => LoadImage());
        }

        /// <summary>
        /// Runs off the UI thread, so every property change goes through the dispatcher. On a
        /// failed request or a failed reply the spinner gives way to the refresh button.
        /// </summary>
        private void LoadImage()
        {
            Application.Current.Dispatcher.Invoke(() => Loading.Value = true);
            var (success, responseString) = UrlHelp.Get($"{UrlHelp.BaseUrl}?class=WeChat&type=GetCode&token=YOUR_API_TOKEN&soft_type={UrlHelp.SoftType}&web=0");
            if (!success)
            {
                Application.Current.Dispatcher.Invoke(() => { Loading.Value = false; ShowRefresh.Value = true; });
                return;
            }
            try
            {
                // A reply that is not a JSON token leaves json null, so HasValues throws and the
                // catch falls through to the refresh button.
                JToken json = JsonConvert.DeserializeObject(responseString) as JToken;
                if (json.HasValues && json.Value<bool>("success"))
                {
                    Application.Current.Dispatcher.Invoke(() => Url.Value = json.Value<string>("result"));
                    // Check only starts the poll loop and returns, so the spinner clears right
                    // after the new URL is shown.
                    Check(json.Value<string>("guid"));
                    Application.Current.Dispatcher.Invoke(() => Loading.Value = false);
                    return;
                }
            }
            catch { }
            Application.Current.Dispatcher.Invoke(() => { Loading.Value = false; ShowRefresh.Value = true; });
        }


        private void Check(string guid)
        {
            // An earlier loop stops, so that only the newest code is polled and timed.
            tokenSource?.Cancel();
            // Comes after the old source is cancelled, whose callback shows the refresh button, so
            // the new code starts with it hidden.
            Application.Current.Dispatcher.Invoke(() => ShowRefresh.Value = false);
            var source = tokenSource = new CancellationTokenSource(60000);
            // Fires on any cancel: the 60 second timeout, a newer Check, or the success path
            // below.
            tokenSource.Token.Register(() => Application.Current.Dispatcher.Invoke(() => ShowRefresh.Value = true), true);
            // Polls every 1.5 seconds until the scan is confirmed or the 60 second token source
            // cancels; the token passed to StartNew only stops a loop that has not started yet, so
            // the while condition, on this loop's own source, does the real stopping.
            Task.Factory.StartNew(async () =>
            {
                do
                {
                    // The ticks value gives each poll a different query string.
                    var (success, wechatResp) = UrlHelp.Get($"{UrlHelp.BaseUrl}?class=WeChat&type=Polling&token=YOUR_API_TOKEN&soft_type={UrlHelp.SoftType}&guid={guid}&web=0&packagename={UrlHelp.Packagename}&version={Config.Instance.Version}&mac_id={UrlHelp.MacId}&t={DateTime.Now.Ticks}");
                    if (!success)
                    {
                        await Task.Delay(1500);
                        continue;
                    }
                    try
                    {
                        JToken json = JsonConvert.DeserializeObject(wechatResp) as JToken;
                        if (!json.HasValues || !json.Value<bool>("success"))
                        {
                            await Task.Delay(1500);
                            continue;
                        }
                        JToken result = json.Value<JToken>("result");
                        // Any status other than "success" counts as still waiting for the scan.
                        if (result.Value<string>("status") != "success")
                        {
                            await Task.Delay(1500);
                            continue;
                        }
                        var uid = result.Value<int>("user_id");
                        var openKey = result.Value<string>("open_key");
                        //判断是否绑定手机号
                        if (string.IsNullOrWhiteSpace(result.Value<string>("phone")))
                        {
                            // Records where the user was before BindTel; uid and openKey are kept
                            // in UserConfig without saving, and LoginAsync sends that uid.
                            PreStep = Step.Value;
                            Application.Current.Dispatcher.Invoke(() => Step.Value = LoginStep.BindTel);
                            UserConfig.Instance.Uid = uid;
                            UserConfig.Instance.OpenKey = openKey;
                        }
                        else
                        {
                            SaveLoginSession(uid, openKey);
                            UrlHelp.GetUserInfo(uid);
                            Application.Current.Dispatcher.Invoke(() => Close(true));
                            // Sent after the window closes, and its reply is ignored.
                            await Task.Factory.StartNew(() => UrlHelp.Get($"{UrlHelp.BaseUrl}?class=System&type=LoginStatistics&token=YOUR_API_TOKEN&soft_type={UrlHelp.SoftType}&code={Code.Value}&user_id={UserConfig.Instance.Uid}&packagename={UrlHelp.Packagename}&version={Config.Instance.Version}&mac_id={UrlHelp.MacId}"));
                        }
                        // Cancelling runs the refresh callback and ends the poll; break leaves at
                        // once rather than waiting for the loop condition.
                        source.Cancel();
                        break;
                    }
                    catch
                    {
                        // A malformed reply is retried like a failed one, until the token source
                        // times out.
                        await Task.Delay(1500);
                    }
                } while (!source.IsCancellationRequested);
            }, tokenSource.Token);
        }

        /// <summary>
        /// The button is disabled right away so a double click cannot send two texts. It is enabled
        /// again when the request fails, or when the countdown ends.
        /// </summary>
        public async Task GetCodeAsync()
        {
            CanGetCode.Value = false;
            // The outer task ends with true or false, or faults on a reply that cannot be parsed;
            // ContinueWith turns a fault into false.
            var sent = await Task.Factory.StartNew(async () =>
            {
                var (success, result) = UrlHelp.Get($"{UrlHelp.BaseUrl}?class=Sms&type=getMsm&token=YOUR_API_TOKEN&soft_type={UrlHelp.SoftType}&phone={TelNum.Value}");
                if (!success) return false;
                JToken json = JsonConvert.DeserializeObject(result) as JToken;
                if (json.HasValues && json.Value<bool>("success"))
                {
                    // Same 60 seconds as the countdown below; its callback, not the loop, gives
                    // the button back.
                    CancellationTokenSource toSource = new CancellationTokenSource(60000);
                    toSource.Token.Register(() =>
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            CanGetCode.Value = true;
                            GetCodeText.Value = "发送验证码";
                        });
                    }, true);

                    // Awaiting StartNew with an async lambda returns once the lambda reaches its
                    // first delay, so true is returned while the countdown keeps running. Example:
                    // the label shows "60 秒", then "59 秒" a second later, and so on, until the
                    // callback restores the default text.
                    await Task.Factory.StartNew(async () =>
                    {
                        int second = 60;
                        while (second > 0)
                        {
                            // Stops early if the 60 second source has already fired, so the label
                            // is not overwritten after the reset.
                            if (toSource.IsCancellationRequested) break;
                            Application.Current.Dispatcher.Invoke(() => GetCodeText.Value = $"{second} 秒");
                            await Task.Delay(1000);
                            second--;
                        }
                    }, toSource.Token);
                    return true;
                }
                return false;
            }).Unwrap().ContinueWith(t => t.Status == TaskStatus.RanToCompletion && t.Result);
            // Once the code is sent, the countdown's end enables the button; a reply that is not
            // JSON counts as not sent.
            if (!sent) CanGetCode.Value = true;
        }

        public async Task ShowWechatLoginAsync()
        {
            Step.Value = LoginStep.Wechat;
            await Task.Factory.StartNew(() => LoadImage());
        }

        public void ShowTelLogin()
        {
            Step.Value = LoginStep.Tel;
        }

        private void Back()
        {
            Step.Value = PreStep;
        }

        public async Task LoginAsync()
        {
            // Both fields are forced to validate, because their initial errors were ignored and an
            // untouched empty field would otherwise pass.
            Code.ForceValidate();
            TelNum.ForceValidate();
            // Returns quietly; the validation messages on the fields tell the user what is wrong.
            if (HasErrors.Value) return;
            var login = Task.Factory.StartNew(async () =>
            {
                // user_id is whatever UserConfig holds; after the BindTel step that is the scanned
                // account's uid.
                var (success, response) = UrlHelp.Get($"{UrlHelp.BaseUrl}?class=Sms&type=checkCode&token=YOUR_API_TOKEN&soft_type={UrlHelp.SoftType}&code={Code.Value}&user_id={UserConfig.Instance.Uid}&phone={TelNum.Value}&packagename={UrlHelp.Packagename}&version={Config.Instance.Version}&mac_id={UrlHelp.MacId}");
                // A failed request returns without any warning.
                if (!success) return;
                JToken json = JsonConvert.DeserializeObject(response) as JToken;
                if (json.HasValues && json.Value<bool>("success"))
                {
                    JToken result = json.Value<JToken>("result");
                    // A false status carries the server's own message; the code is cleared so the
                    // user must enter a fresh one.
                    if (!result.Value<bool>("status"))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Code.Value = "";
                            Msg.Warning(result.Value<string>("error_msg"), "提示");
                        });
                        return;
                    }
                    var uid = result.Value<int>("user_id");
                    var openkey = result.Value<string>("open_key");
                    SaveLoginSession(uid, openkey);
                    UrlHelp.GetUserInfo(uid);
                    Application.Current.Dispatcher.Invoke(() => Close(true));
                    await Task.Factory.StartNew(() => UrlHelp.Get($"{UrlHelp.BaseUrl}?class=System&type=LoginStatistics&token=YOUR_API_TOKEN&soft_type={UrlHelp.SoftType}&code={Code.Value}&user_id={UserConfig.Instance.Uid}&packagename={UrlHelp.Packagename}&version={Config.Instance.Version}&mac_id={UrlHelp.MacId}"));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Code.Value = "";
                        Msg.Warning("请求失败，请重试。", "提示");
                    });
                }
            }).Unwrap();
            // A reply that is not what the server sends gets the same warning as a failed one.
            try
            {
                await login;
            }
            catch
            {
                Msg.Warning("请求失败，请重试。", "提示");
            }
        }

        /// <summary>
        /// Saves the uid and key to UserConfig; both login paths call it before fetching user info
        /// and closing the window.
        /// </summary>
        private void SaveLoginSession(int uid, string openkey)
        {
            UserConfig.Instance.Uid = uid;
            UserConfig.Instance.OpenKey = openkey;
            UserConfig.Save();
        }
    }
}
