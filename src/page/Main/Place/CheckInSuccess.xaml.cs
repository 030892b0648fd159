/*
 * Shows the result of a check-in. ShowData turns the response dictionary into CheckInSuccessClass,
 * shows the place name and the experience gained, then picks either the no-lord panel or the lord
 * panel. When a lord exists, its userID is compared with the current user's to choose the
 * encouragement text. The Lord object, carrying expDiff as expr, then becomes the lord grid's data
 * context.
 */
namespace ZALDATIA.Pages.Main.Place {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Description for CheckInSuccess.
    /// </summary>
    public partial class CheckInSuccess : ChildWindow {

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the CheckInSuccess class.
        /// </summary>
        public CheckInSuccess() {
            InitializeComponent();
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Show Data
        /// </summary>
        /// <param name="data">Data</param>
        /// <param name="userData">Extra Data</param>
        public void ShowData(object data, object userData) {
            CheckInSuccessClass c = QKClassHelp.Create<CheckInSuccessClass>(data);
            // data must be a Dictionary<string, object> with a poiName key; otherwise the cast
            // yields null or the lookup throws.
            this.txtPoiName.Text = (data as System.Collections.Generic.Dictionary<string, object>)["poiName"] as string;

            Lord lord = QKClassHelp.Create<Lord>(c.lord);

            // With exp 5 and expTotal 40 this reads "经验值+5点，在此地总经验值：40".
            this.txtMsg.Text = "经验值+" + c.exp + "点，在此地总经验值：" + c.expTotal;

            // A null Lord from the lord field shows the no-lord panel, and the return skips every
            // lord comparison below.
            if(lord == null) {
                lord = new Lord {
                    Vissible = false
                };
                this.hasLordGrid.Visibility = Visibility.Collapsed;
                this.noLordGrid.Visibility = Visibility.Visible;

                return;
            }
            // Both IDs are untyped, so they are compared in string form; a number 123 and the text
            // "123" match. userData must hold a userID entry.
            if(lord.userID.ToString() == (userData as System.Collections.Generic.Dictionary<string, object>)["userID"].ToString()) {
                // When the current user is lord, a zero expDiff selects the just-became-lord
                // message and any other value the hold-your-ground message; a null expDiff throws
                // here.
                if(c.expDiff.ToString() == "0") {
                    this.txtExpr.Text = "恭喜您成为该地地主，继续加油吧";
                } else {
                    this.txtExpr.Text = "地主加油，努力保住你的地盘";
                }
            } else {
                // For another user's lordship with expDiff 12 and nickName A, this shows
                // "距离地主A还差12点，继续加油吧".
                this.txtExpr.Text = "距离地主" + lord.nickName + "还差" + c.expDiff + "点，继续加油吧";
            }
            lord.Vissible = true;

            // The gap is copied into expr so the lord grid can bind to it with the lord's other
            // fields.
            lord.expr = c.expDiff;
            this.lordGrid.DataContext = lord;
            this.hasLordGrid.Visibility = Visibility.Visible;
            this.noLordGrid.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Event Handler
        private void btnOk_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        #endregion

        #region Local Class
        /// <summary>
        /// Lord
        /// </summary>
        public class Lord : QKBaseClass {

            /// <summary>
            /// UserID
            /// </summary>
            public object userID {
                get;
                set;
            }

            /// <summary>
            /// NickName
            /// </summary>
            public object nickName {
                get;
                set;
            }

            /// <summary>
            /// Icon35
            /// </summary>
            public object icon35 {
                get;
                set;
            }

            /// <summary>
            /// Expr
            /// </summary>
            public object expr {
                get;
                set;
            }

            /// <summary>
            /// Vissible
            /// </summary>
            public bool Vissible {
                // Set to true only on the lord branch of ShowData, before the Lord becomes the
                // grid's data context.
                get;
                set;
            }

        }

        /// <summary>
        /// CheckinSuccess
        /// </summary>
        public class CheckInSuccessClass : QKBaseClass {

            /// <summary>
            /// exp
            /// </summary>
            public object exp {
                get;
                set;
            }

            /// <summary>
            /// expDiff
            /// </summary>
            public object expDiff {
                get;
                set;
            }

            /// <summary>
            /// ExpTotal
            /// </summary>
            public object expTotal {
                get;
                set;
            }

            /// <summary>
            /// Lord
            /// </summary>
            public object lord {
                // Raw lord data, converted to Lord in ShowData; when that conversion gives null,
                // the no-lord panel is used.
                get;
                set;
            }

        }

        #endregion
    }
}
