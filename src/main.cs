/*
 * Runs the signed-in tray window. The constructor reads the account from settings.xml, builds
 * authenticated links and starts polling. Every 30 minutes, request2site sends an asynchronous
 * request, and its callback, OnResponse, leaves the body in response_result. A 6-second UI timer
 * watches that field, parses an ok response, rebuilds the promotion list through make_item_list
 * and, when a message is present, shows a balloon and records it with save_message_history. The
 * other handlers move or resize the window, open site pages through OpenLink, and switch accounts
 * by stopping both timers before closing.
 */
namespace solrevia
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Xml;

    public partial class main : Window
    {
        // Fields
        private string first_name;
        private string last_name;
        private string uid;
        private string h;
        private int up;
        /// <summary>
        /// Hand-off point between OnResponse, which fills it on a callback thread, and the UI timer
        /// in request2site, which reads it and then clears it; an empty value means no response
        /// yet.
        /// </summary>
        private string response_result = "";
        private DispatcherTimer _timer_info;
        private DispatcherTimer _timer;
        /// <summary>
        /// The poll period in milliseconds, stored as text: 1800000 ms is 30 minutes.
        /// </summary>
        private string timer_info_freq = "1800000";
        /// <summary>
        /// Counts the 6-second ticks of _timer while a response is awaited; it is reset to 0 when
        /// the wait ends, whichever way it ends.
        /// </summary>
        private int TimerTick;
        private string url_request;
        private string url_my_orders = "http://jalridex.example/account/orders/";
        private string url_my_coupons = "http://jalridex.example/account/coupons/";
        private string url_my_friends = "http://jalridex.example/account/friends/";
        private string url_my_addresses = "http://jalridex.example/account/addresses/";
        private string url_coupon_help = "http://jalridex.example/invite/";
        /// <summary>
        /// Query string appended to each account link, built in the constructor from uid, h and
        /// version_number.
        /// </summary>
        private string url_auth;
        /// <summary>
        /// The last ok response, kept so test_notify can replay its message.
        /// </summary>
        private XmlDocument last_response;
        private ArrayList itemsList;
        /// <summary>
        /// Set by window_initiateWiden and cleared by window_endWiden; both widen handlers resize
        /// only while it is true.
        /// </summary>
        private bool isWiden;
        /// <summary>
        /// The maximum number of 6-second ticks to wait, roughly six minutes before the request is
        /// aborted.
        /// </summary>
        private int wait_timeout = 60;
        private int version_number = 1;
        

        public main()
        {
            this.InitializeComponent();
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            foreach (string arg in commandLineArgs)
            {
                // Started with --from-autorun, the window begins hidden and only the tray icon
                // shows until Show_hide is used.
                if (arg == "--from-autorun")
                {
                    base.Visibility = Visibility.Hidden;
                }
            }
            XmlDocument document = new XmlDocument();
            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "solrevia");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = System.IO.Path.Combine(path, "settings.xml");
            // Load throws if settings.xml is missing, and App opens this window only when the file
            // exists. Every element read below must be present, and up must parse as an integer.
            document.Load(path);
            this.top_text.Text = document["settings"]["first_name"].InnerText + " " + document["settings"]["last_name"].InnerText;
            this.first_name = document["settings"]["first_name"].InnerText;
            this.last_name = document["settings"]["last_name"].InnerText;
            this.uid = document["settings"]["u"].InnerText;
            this.h = document["settings"]["h"].InnerText;
            this.up = int.Parse(document["settings"]["up"].InnerText);
            // For example, uid 42 and h abc give "?uid=42&h=abc&icv=1", which the following lines
            // append to each account link.
            this.url_auth = "?uid=" + this.uid + "&h=" + this.h + "&icv=" + this.version_number.ToString();
            this.url_my_orders = this.url_my_orders + this.url_auth;
            this.url_my_coupons = this.url_my_coupons + this.url_auth;
            this.url_my_friends = this.url_my_friends + this.url_auth;
            this.url_my_addresses = this.url_my_addresses + this.url_auth;
            this.url_coupon_help = this.url_coupon_help + this.url_auth;
            this.itemsList = new ArrayList();
            // The list starts with this header item, id "-1", so it shows before the first
            // response arrives; make_item_list adds the same item again whenever it rebuilds the
            // list.
            Action item = new Action("-1", "Romanson", "Romanson", "Текущие акции", "До конца акции 2 ч. 22 мин.", "0", "-35%");
            this.itemsList.Add(item);
            this.listBox1.ItemsSource = this.itemsList;
            // Capturing the mouse on press keeps MouseMove events coming to the rectangle even
            // when the pointer leaves it, so dragging the left edge keeps working.
            this.left_rectangle.MouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs args) {
                (sender as Rectangle).CaptureMouse();
            };
            // Starting the timer also sends the first request at once, before the constructor
            // finishes.
            this.InitializeTimer();
            this.left_rectangle.MouseMove += delegate (object sender, MouseEventArgs args) {
                if ((sender as Rectangle).IsMouseCaptured)
                {
                    // x is the pointer's offset from the window's left edge. Moving Left by x and
                    // shrinking Width by x keeps the right edge fixed; for example, x = -20 moves
                    // the window 20 to the left and makes it 20 wider.
                    double x = args.GetPosition(this).X;
                    base.Left = base.Left + x;
                    base.Width = base.ActualWidth - x;
                }
            };
            this.left_rectangle.MouseLeftButtonUp += delegate (object sender, MouseButtonEventArgs args) {
                (sender as Rectangle).ReleaseMouseCapture();
            };
        }

        private void InitializeTimer()
        {
            // The poll URL carries uid and h in its path, unlike the account links, which use
            // url_auth.
            this.url_request = "http://jalridex.example/client/response/" + this.uid + "/" + this.h + "/?icv=" + version_number.ToString();

            this._timer_info = new DispatcherTimer();
            this._timer_info.Interval = TimeSpan.FromMilliseconds(Convert.ToDouble(this.timer_info_freq));
            this._timer_info.Tick += delegate (object s, EventArgs a) {
                this.request2site();
            };
            this._timer_info.Start();
            // The first poll happens immediately instead of waiting one full 30-minute interval.
            this.request2site();
        }

        private void request2site()
        {
            // Each call starts one asynchronous request and passes the request object as state, so
            // OnResponse can call EndGetResponse on it.
            WebRequest wrq = WebRequest.Create(this.url_request);
            wrq.BeginGetResponse(new AsyncCallback(this.OnResponse), wrq);
            // Each request gets a new 6-second watcher timer stored in _timer, which
            // change_account stops.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(6000);
            _timer.Tick += delegate (object s, EventArgs a) {
                this.TimerTick++;
                // With wait_timeout at 60, the request is aborted on tick 61, about 366 seconds
                // after it started.
                if (this.TimerTick > this.wait_timeout)
                {
                    this._timer.Stop();
                    this.TimerTick = 0;
                    wrq.Abort();
                }
                // A non-empty body means OnResponse has finished. It is parsed here on the UI
                // thread because the controls may only be changed from that thread.
                if (this.response_result != "")
                {
                    this._timer.Stop();
                    this.TimerTick = 0;
                    try
                    {
                        XmlDocument items = new XmlDocument();
                        // A null XmlResolver stops LoadXml from fetching external DTDs or
                        // entities.
                        items.XmlResolver = null;
                        items.LoadXml(this.response_result);
                        // Only a response whose status is ok changes state. Other statuses leave
                        // everything as it was, and an exception skips whatever steps remain.
                        if (items["response"]["status"].InnerText == "ok")
                        {
                            this.last_response = items;
                            this.make_item_list(items);
                            // A message element triggers both the balloon and a new entry in the
                            // saved message history.
                            if ((this.last_response != null) && (this.last_response["response"]["message"] != null))
                            {
                                Samples.FancyBalloon balloon = new Samples.FancyBalloon(this.last_response);
                                this.notify_icon.ShowCustomBalloon(balloon, PopupAnimation.Slide, 18000000);
                                this.save_message_history(this.last_response);
                            }
                        }
                    }
                    catch
                    {
                    }
                    wrq.Abort();
                    // Clearing the body means the next poll starts from an empty buffer and
                    // doesn't handle the old response again.
                    this.response_result = "";
                }
            };
            this._timer.Start();

        }

        private void save_message_history(XmlDocument xml)
        {
            // Only responses with message_name are recorded, and such responses must also carry
            // message_dt and message, or the reads below throw.
            if (xml["response"]["message_name"] != null)
            {
                XmlElement last_messages;

                XmlDocument settings = new XmlDocument();
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "solrevia");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                path = System.IO.Path.Combine(path, "settings.xml");
                settings.Load(path);


                // The container is created on first use and reused afterwards, so each recorded
                // message adds one more entry.
                if (settings["settings"]["last_messages"] == null)
                {
                    last_messages = settings.CreateElement("last_messages");
                }
                else
                {
                    last_messages = settings["settings"]["last_messages"];
                }

                XmlElement message = settings.CreateElement("message");
                XmlElement name = settings.CreateElement("name");
                name.InnerText = xml["response"]["message_name"].InnerText;
                message.AppendChild(name);
                XmlElement dt = settings.CreateElement("dt");
                dt.InnerText = xml["response"]["message_dt"].InnerText;
                message.AppendChild(dt);
                XmlElement xaml = settings.CreateElement("xaml");
                // InnerXml copies the message markup as nested XML rather than as escaped text.
                xaml.InnerXml = xml["response"]["message"].InnerXml;
                message.AppendChild(xaml);
                last_messages.AppendChild(message);
                // Appending an element that is already a child moves it to the end of settings
                // without duplicating it; a new container is inserted here.
                settings["settings"].AppendChild(last_messages);
                // The whole file is rewritten, including the account fields that the constructor
                // reads.
                settings.Save(path);

            }
        }

        private void make_item_list(XmlDocument items)
        {
            // The coupon total and its label are shown only when the response has coupon_summ;
            // otherwise they keep their previous state.
            if (items["response"]["coupon_summ"] != null)
            {
                this.cupon_summ.Text = items["response"]["coupon_summ"].InnerText;
                this.cupon_summ.Visibility = Visibility.Visible;
                this.cupon_summ1.Visibility = Visibility.Visible;
            }
            // The response must contain an actions element, and the list is rebuilt only when that
            // element has current; otherwise the old list stays.
            if (items["response"]["actions"]["current"] != null)
            {
                // A new ArrayList is assigned to ItemsSource because ArrayList raises no change
                // notifications, so editing the old list in place would not refresh the list box.
                this.itemsList = new ArrayList();
                Action item = new Action("-1", "Romanson", "Romanson", "Текущие акции", "До конца акции 2 ч. 22 мин.", "0", "-35%");
                this.itemsList.Add(item);
                string background = "";
                for (int i = 0; i < items["response"]["actions"]["current"].ChildNodes.Count; i++)
                {
                    // Rows alternate by index: i = 0 gets "aaa", i = 1 gets "0", and i = 2 gets
                    // "aaa" again.
                    if (i % 2 == 0)
                    {
                        background = "aaa";
                    }
                    else
                    {
                        background = "0";
                    }
                    // Each child must have id, nick, name, what_is_it, time_left and max_discount;
                    // a max_discount of 35 becomes "-35%".
                    Action action = new Action(items["response"]["actions"]["current"].ChildNodes[i]["id"].InnerText, items["response"]["actions"]["current"].ChildNodes[i]["nick"].InnerText, items["response"]["actions"]["current"].ChildNodes[i]["name"].InnerText, items["response"]["actions"]["current"].ChildNodes[i]["what_is_it"].InnerText, items["response"]["actions"]["current"].ChildNodes[i]["time_left"].InnerText, background, "-" + items["response"]["actions"]["current"].ChildNodes[i]["max_discount"].InnerText + "%");
                    this.itemsList.Add(action);
                }
                this.listBox1.ItemsSource = this.itemsList;
            }
        }


        protected void OnResponse(IAsyncResult ar)
        {
            // Failures are swallowed and leave response_result empty, so after a network error the
            // UI timer keeps waiting until its timeout.
            try
            {
                // This runs on a callback thread, not the UI thread, so it only stores the body in
                // response_result for the UI timer to pick up.
                WebRequest wr = (WebRequest)ar.AsyncState;
                using (WebResponse resp = wr.EndGetResponse(ar))
                {
                    Stream respStream = resp.GetResponseStream();
                    StreamReader reader = new StreamReader(respStream);
                    string outputData;
                    string respResult = "";
                    // ReadLine drops line breaks, so a body of several lines is joined into one
                    // string.
                    while ((outputData = reader.ReadLine()) != null)
                    {
                        respResult += outputData;
                    }
                    respStream.Close();
                    resp.Close();
                    this.response_result = respResult;
                }
            }
            catch (Exception)
            {

            }
        }
        

        private void Start_Info_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window while the left button stays pressed, which is why it is
            // called from a left-button-down handler.
            DragMove();
        }
        
        private void window_initiateWiden(object sender, MouseButtonEventArgs e)
        {
            this.isWiden = true;
        }

        private void window_widen(object sender, MouseEventArgs e)
        {
            Rectangle rectangle = (Rectangle)sender;
            if (this.isWiden)
            {
                // Capture is taken on the first move after the press, so movement outside the
                // rectangle keeps resizing the window.
                rectangle.CaptureMouse();
                // The new width is the pointer's X inside the window plus 5; for example, X = 300
                // gives 305. Non-positive results are ignored.
                double width = e.GetPosition(this).X + 5.0;
                if (width > 0.0)
                {
                    base.Width = width;
                }
            }
        }

        private void window_endWiden(object sender, MouseButtonEventArgs e)
        {
            this.isWiden = false;
            Rectangle rectangle = (Rectangle)sender;
            rectangle.ReleaseMouseCapture();
        }

        private void window_widen_bottom(object sender, MouseEventArgs e)
        {
            Rectangle rectangle = (Rectangle)sender;
            if (this.isWiden)
            {
                rectangle.CaptureMouse();
                // Follows the same rule as window_widen but for height, and shares isWiden, so
                // window_initiateWiden must have run first.
                double height = e.GetPosition(this).Y + 5.0;
                if (height > 0.0)
                {
                    base.Height = height;
                }
            }
        }
        
        private void show_context(object sender, RoutedEventArgs e)
        {
            // Placing the menu against the window opens it there, whichever control raised the
            // event.
            this.cm.PlacementTarget = this;
            this.cm.IsOpen = true;
        }

        private void go_to_action(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the Action of its row, and its nick becomes the catalog
            // path segment.
            Action selectedItem = (Action)((Button)sender).DataContext;
            // This link carries uid and h but not icv, unlike url_auth.
            this.OpenLink("http://jalridex.example/catalog/" + selectedItem.nick + "/?uid=" + this.uid + "&h=" + this.h);
        }


        public void OpenLink(string sUrl)
        {
            try
            {
                // Process.Start with a URL hands it to the system's default handler. If that
                // fails, the code launches IExplore.exe with the URL, and errors from that
                // fallback are swallowed, so a failed open shows nothing.
                Process.Start(sUrl);
            }
            catch (System.Exception exception)
            {
                if (exception.GetType().ToString() != "System.ComponentModel.Win32Exception")
                {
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
                return;
            }
        }
        private void exit(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void my_orders(object sender, RoutedEventArgs e)
        {
            this.OpenLink(this.url_my_orders);
        }
        private void my_coupons(object sender, RoutedEventArgs e)
        {
            this.OpenLink(this.url_my_coupons);
        }

        private void my_friends(object sender, RoutedEventArgs e)
        {
            this.OpenLink(this.url_my_friends);
        }

        private void my_addresses(object sender, RoutedEventArgs e)
        {
            this.OpenLink(this.url_my_addresses);
        }

        private void Show_hide(object sender, RoutedEventArgs e)
        {
            // Hidden rather than minimised, so the window also leaves the taskbar; Hide_form
            // minimises instead.
            if (base.Visibility == Visibility.Visible)
            {
                base.Visibility = Visibility.Hidden;
            }
            else
            {
                base.Visibility = Visibility.Visible;
            }
        }

        private void Hide_form(object sender, RoutedEventArgs e)
        {
            base.WindowState = WindowState.Minimized;
        }

        private void test_notify(object sender, RoutedEventArgs e)
        {
            // Replays the message from the last ok response if it had one, and otherwise shows the
            // balloon's default content; both use a timeout of 40000 instead of the poll path's
            // 18000000.
            if ((this.last_response != null) && (this.last_response["response"]["message"] != null))
            {
                Samples.FancyBalloon balloon = new Samples.FancyBalloon(this.last_response);
                this.notify_icon.ShowCustomBalloon(balloon, PopupAnimation.Slide, 40000);
            }
            else
            {
                Samples.FancyBalloon balloon = new Samples.FancyBalloon();
                this.notify_icon.ShowCustomBalloon(balloon, PopupAnimation.Slide, 40000);
            }
        }

        private void item_history_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = e.Source as MenuItem;
            // Shows the Name of the menu item that raised the click, taken from e.Source rather
            // than from sender.
            MessageBox.Show(menuItem.Name);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void About(object sender, RoutedEventArgs e)
        {
            about about = new about();
            // ShowDialog blocks this window until the about window closes.
            about.ShowDialog();
        }

        private void change_account(object sender, RoutedEventArgs e)
        {
            // Showing auth first keeps a window open after this one closes. Stopping both timers
            // and disposing the tray icon ends polling and removes the icon for the old account.
            auth auth = new auth();
            auth.Show();
            this._timer_info.Stop();
            this._timer.Stop();
            this.notify_icon.Dispose();
            base.Close();
        }


        private void cupon_summ_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the coupon total opens the invite help page, while the _1 handler opens the
            // coupon list.
            this.OpenLink(this.url_coupon_help);
        }

        private void cupon_summ_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            this.OpenLink(this.url_my_coupons);
        }
    }
}
