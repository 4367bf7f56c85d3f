/*
 * Signs a user in from a draggable login window. After checking that email and password are not
 * empty, it sends them as query parameters in an asynchronous web request, and a dispatcher timer
 * polls the shared response_result field that the worker-thread callback fills in. When the
 * returned XML reports status "ok", selected fields are copied into a settings.xml file under the
 * application data folder and the main window replaces this one. Any other status, an exception or
 * a web error is shown in a message box and re-enables the login button. Other handlers open help,
 * registration and password-reminder pages through OpenLink, or move focus to the input fields.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace solrevia
{
    public partial class auth : Window
    {
        /// <summary>
        /// Created anew for each login attempt; OnResponse stops it through the dispatcher, which
        /// runs only after the click handler has finished assigning it.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _timer;
        int TimerTick;
        /// <summary>
        /// An empty string means no response has arrived yet; it is written by OnResponse on a
        /// worker thread and read by the timer on the UI thread.
        /// </summary>
        private string response_result = "";
        private string how_to_use_url = "http://pricehost.example/ip_client_help/";
        private string registration_url = "http://client.pricehost.example/";
        private string remind_password_url = "http://pricehost.example/remaind_password/";
        /// <summary>
        /// Counted in timer ticks, not seconds: with the 6000 ms interval the request is aborted on
        /// tick 61, about 366 seconds after the click.
        /// </summary>
        private int wait_timeout = 60;
        public auth()
        {
            this.InitializeComponent();
            email.Focus();
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Disabled first so a second click cannot start another request while this one runs;
            // each exit path below turns it back on.
            button1.IsEnabled = false;
            if (email.Text == "")
            {
                System.Windows.MessageBox.Show("Пожалуйста, введите email");
                email.Focus();
                button1.IsEnabled = true;
                return;
            }

            if (password.Password == "")
            {
                System.Windows.MessageBox.Show("Пожалуйста, введите пароль");
                password.Focus();
                button1.IsEnabled = true;
                return;
            }

            // Both values are reset so a tick counter or a reply left over from an earlier attempt
            // cannot affect this one.
            TimerTick = 0;
            response_result = "";
            // EscapeDataString keeps characters such as & or + in the email or password from
            // breaking the query string.
            WebRequest wrq = WebRequest.Create("http://pricehost.example/client/auth.php?email=" + Uri.EscapeDataString(email.Text) + "&password=" + Uri.EscapeDataString(password.Password));
            // Returns at once; the reply is handled by OnResponse on a worker thread.
            wrq.BeginGetResponse(new AsyncCallback(OnResponse), wrq);

            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(6000);
            _timer.Tick += new EventHandler((s, a) =>
            {
                TimerTick++;
                // Aborting a pending request makes EndGetResponse in OnResponse throw a
                // WebException, which is reported there.
                if (TimerTick > wait_timeout)
                {
                    _timer.Stop();
                    wrq.Abort();
                    button1.IsEnabled = true;
                }

                if (response_result != "")
                {
                    _timer.Stop();
                    try
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(response_result);

                        // If any element on this path is missing, the indexer yields null and the
                        // resulting NullReferenceException is caught below and shown.
                        string status = xd["auth"]["result"]["status"].InnerText;
                        if (status == "ok")
                        {
                            string setting_xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                            setting_xml += "<settings>";
                            // InnerXml copies the child markup unchanged, and LoadXml below
                            // re-parses the assembled string, so malformed content also ends in
                            // the catch block.
                            setting_xml += "<first_name>" + xd["auth"]["result"]["first_name"].InnerXml + "</first_name>";
                            setting_xml += "<last_name>" + xd["auth"]["result"]["last_name"].InnerXml + "</last_name>";
                            setting_xml += "<u>" + xd["auth"]["result"]["u"].InnerXml + "</u>";
                            setting_xml += "<h>" + xd["auth"]["result"]["h"].InnerXml + "</h>";
                            setting_xml += "<up>" + xd["auth"]["result"]["up"].InnerXml + "</up>";
                            setting_xml += "</settings>";

                            XmlDocument settings_xd = new XmlDocument();
                            settings_xd.LoadXml(setting_xml);

                            string account_setting_folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "solrevia");

                            if (!System.IO.Directory.Exists(account_setting_folder))
                            {
                                System.IO.Directory.CreateDirectory(account_setting_folder);
                            }

                            // The variable now holds the full file path,
                            // <ApplicationData>\solrevia\settings.xml.
                            account_setting_folder = System.IO.Path.Combine(account_setting_folder, "settings.xml");

                            settings_xd.Save(account_setting_folder);
                            button1.IsEnabled = true;
                            Window main_window = new main();
                            this.Visibility = Visibility.Collapsed;
                            main_window.Show();
                            this.Close();
                        }
                        else
                        {
                            // The server's status text is shown as the message.
                            System.Windows.MessageBox.Show(status);
                            button1.IsEnabled = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                        button1.IsEnabled = true;
                    }
                    wrq.Abort();
                }
            });
            _timer.Start();
        }

        /// <summary>
        /// Runs on a worker thread, so every UI change here goes through Dispatcher.BeginInvoke.
        /// </summary>
        protected void OnResponse(IAsyncResult ar)
        {
            // Get the WebRequest from IAsyncResult passed in.
            WebRequest request = (WebRequest)ar.AsyncState;

            // Get the  WebResponse and its stream
            WebResponse response;
            try
            {
                response = request.EndGetResponse(ar);
            }
            catch (WebException ex)
            {
                // On any web failure, including an abort by the timeout, the timer is stopped and
                // the button re-enabled on the UI thread; response_result stays empty.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        _timer.Stop();
                        System.Windows.MessageBox.Show(ex.Message);
                        button1.IsEnabled = true;
                    }
                ));
                return;
            }
            using (response)
            {
                Stream streamResponse = response.GetResponseStream();

                StreamReader sr = new StreamReader(streamResponse);
                string strLine;
                string strResult;
                strResult = "";

                // ReadLine drops line breaks, so a multi-line reply is joined into a single string
                // before parsing.
                while ((strLine = sr.ReadLine()) != null)
                {
                    strResult += strLine;
                }

                streamResponse.Close();
                response.Close();
                // Assigned only after the whole body has been read, so the timer never sees
                // partial text.
                response_result = strResult;
            }
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    return;
                }
            ));
        }

        /// <summary>
        /// Opens the URL with the shell's default handler and falls back to starting IExplore.exe
        /// with the URL as its argument. Every failure in the fallbacks is swallowed, so callers
        /// never see an error.
        /// </summary>
        public void OpenLink(string sUrl)
        {
            try
            {
                Process.Start(sUrl);
            }
            catch (System.Exception err)
            {

                // Compares the exact type name, so any other exception type takes this branch,
                // which tries IExplore.exe up to twice; a Win32Exception gets one try.
                if (err.GetType().ToString() != "System.ComponentModel.Win32Exception")
                    try
                    {
                        Process.Start(new ProcessStartInfo("IExplore.exe", sUrl));
                    }
                    catch (System.Exception)
                    {
                        try
                        {
                            Process.Start(new ProcessStartInfo("IExplore.exe", sUrl));
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                else
                {

                    try
                    {
                        Process.Start(new ProcessStartInfo("IExplore.exe", sUrl));
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        private void show_help(object sender, MouseButtonEventArgs e)
        {
            // Help, registration and password-reminder links all go through OpenLink with the
            // fixed URLs held in the fields above.
            OpenLink(how_to_use_url);
        }

        private void go_registration(object sender, RoutedEventArgs e)
        {
            OpenLink(registration_url);
        }

        private void remember_change(object sender, MouseButtonEventArgs e)
        {
        }

        private void remember_password(object sender, MouseButtonEventArgs e)
        {
            OpenLink(remind_password_url);
        }

        private void email_label(object sender, MouseButtonEventArgs e)
        {
            email.Focus();
        }

        private void password_focus(object sender, MouseButtonEventArgs e)
        {
            password.Focus();
        }
    }
}
