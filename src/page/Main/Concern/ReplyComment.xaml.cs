/*
 * Page for replying to a comment. The comment from the navigation parameters is bound to
 * gridComment, the reply text is posted through WebApi.sendCmt, and on success the reply is stored
 * in the session under ReplyComment_ReplySuccess before navigating back. A Comment copy of the
 * reply is built before sending, so its text can be put back on retry or failure and it can later
 * take the returned cmtID. The first application bar button is enabled only while the text box is
 * non-empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace ZALDATIA.Pages.Main.Concern
{
    public partial class ReplyComment : BasePage
    {
        public class Comment : QKBaseClass
        {
            public object targetID { get; set; }

            // 被回复者的userID
            public object targetUserID { get; set; }

            // 被回复者的userName
            public object targetUserName { get; set; }

            public object userID { get; set; }
            public object nickName { get; set; }
            public object icon35 { get; set; }
            public object cmtID { get; set; }
            public object cmtTime { get; set; }
            public object cmtContent { get; set; }
        }

        private Comment cmt = null;
        private Comment sendComment = null;

        public ReplyComment()
        {
            InitializeComponent();

            SetAutoSaveControlList(txtReply);

            // 输入文本框默认获取焦点
            txtReply.Focus();
        }

        protected override void OnPageLoad(int status, int pivot_index)
        {
            base.OnPageLoad(status, pivot_index);

            // Rebuilt from the navigation parameters on every load, including back and
            // reactivation, before the status checks.
            cmt = QKClassHelp.Create<Comment>(NavigationContext.Param);

            gridComment.DataContext = cmt;

            if (status == STATUS_FIRST_LOAD)
            {
                return;
            }
            else if (status == STATUS_REACTIVE_LOAD)
            {
                return;
            }
            else if (status == STATUS_BACK_LOAD)
            {
                return;
            }
            else
            {
                // Any status other than the three known ones ends the app through Utils.app_die.
                Utils.app_die();
            }
        }

        private void ApplicationBarSave_Click(object sender, EventArgs e)
        {
            SendComment();
        }

        private void SendComment()
        {
            this.Focus();

            ShowProgressBar("正在回复...");

            Dictionary<string, object> param = new Dictionary<string, object>();
            param["feedID"] = cmt.targetID;
            param["cmtID"] = cmt.cmtID;
            param["content"] = txtReply.Text;
            param["type"] = 1; // 用户向用户的评论(这个参数对于这个页面总是 1)

            // 发送评论成功之后把评论信息保存
            Dictionary<string, object> user = Utils.session("User") as Dictionary<string, object>;

            // The reply's target is the replied-to comment's author (cmt.userID and cmt.nickName).
            // Its author fields come from the User session dictionary, and cmtID is set only after
            // the server returns one.
            sendComment = new Comment()
            {
                cmtContent = txtReply.Text,
                cmtTime = Utils.ConvertToUnixTimestamp(DateTime.Now).ToString(),
                icon35 = user["icon35"],
                nickName = user["nickName"],
                userID = user["userID"],
                targetID = cmt.targetID,
                targetUserID = cmt.userID,
                targetUserName = cmt.nickName
            };

            // 清空评论框
            txtReply.Text = string.Empty;

            // 发送评论
            WebApi.Instance.sendCmt(param, on_sendComment);
        }

        private void on_sendComment(Dictionary<string, object> param)
        {
            string response = param["response"] as string;

            // A response of "1" is treated as a timeout. OK puts the text back and resends through
            // SendComment; Cancel falls to the else branch, which restores the text only if
            // CheckLoadedData fails.
            if (response == "1" && MessageBox.Show("连接超时，是否重试？", "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                txtReply.Text = sendComment.cmtContent as string;
                SendComment();
            }
            else
            {
                CloseProgressBar();

                if (CheckLoadedData(param))
                {
                    // Any non-empty data must hold a cmtID key, since it is read right after the
                    // Count check. A null or empty data leaves the page open with the text box
                    // still cleared.
                    Dictionary<string, object> data = param["data"] as Dictionary<string, object>;

                    // 回复成功
                    if (data != null && data.Count >= 1)
                    {
                        // 这里返回 cmtID, 更新 cmtID
                        sendComment.cmtID = data["cmtID"];

                        Dictionary<string, object> share = QKClassHelp.ClassToDictionary(sendComment);
                        SESSION("ReplyComment_ReplySuccess", share);

                        NavigationService.GoBack();
                    }
                }
                else
                    txtReply.Text = sendComment.cmtContent as string;
            }
        }

        private void ApplicationBarCancel_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        private void txtReply_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Toggles Buttons[0]: enabled for any non-empty text, disabled when the text is
            // cleared, which also happens right after SendComment empties the box.
            ApplicationBarIconButton btn = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            if(txtReply.Text != string.Empty)
            {
                btn.IsEnabled = true;
            }
            else
            {
                btn.IsEnabled = false;
            }
        }

        private void txtReply_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
