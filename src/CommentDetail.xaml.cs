/*
 * Shows a list of complaint answers on a page as pairs of labels built in code, with a loading
 * indicator around the build. OnAppearing turns the indicator on, calls GetCommentDetails to fill
 * stkAnswer from lstAnswers, then turns it off. GetCommentDetails catches its own errors, hides
 * the indicator and shows an alert, so OnAppearing still reaches its TurnOnOff(false) call
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using WellaTor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentDetail : ContentPage
    {
        /// <summary>
        /// Order matters: entry 0 is shown as the current status and the rest follow below it in
        /// list order.
        /// </summary>
        public List<AnswerComplaint> lstAnswers { get; set; }

        public CommentDetail(List<AnswerComplaint> lstAnswers)
        {
            InitializeComponent();
            // The list is kept by reference, so the page is rebuilt from it on every appearance; a
            // null list makes the Count read throw, which GetCommentDetails catches and reports
            // with the exception message.
            this.lstAnswers = lstAnswers;
        }

        /// <summary>
        /// Runs each time the page appears; GetCommentDetails clears stkAnswer first, so returning to
        /// the page shows the answers once.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                TurnOnOff(true);
                await GetCommentDetails();
                TurnOnOff(false);
            }
            catch (HttpRequestException)
            {
                TurnOnOff(false);
                // Network failures get the fixed app message; any other exception shows its own
                // message text.
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Gets the comment details.
        /// </summary>
        public async System.Threading.Tasks.Task GetCommentDetails()
        {
            try
            {
                stkAnswer.Children.Clear();
                for (int i = 0; i < lstAnswers.Count; i++)
                {
                    Label lblStatus = new Label();
                    Label lblReasonDescription = new Label();
                    FormattedString fstatus = new FormattedString();
                    FormattedString fdescription = new FormattedString();

                    // Wrapping lets long descriptions span several lines instead of being cut off.
                    lblReasonDescription.LineBreakMode = LineBreakMode.WordWrap;

                    // With three answers the labels read "ESTATUS ACTUAL: <status of entry 0>",
                    // then the bare status of entries 1 and 2.
                    if (i == 0)
                    {
                        fstatus.Spans.Add(new Span
                        {
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.White,
                            Text = string.Format("ESTATUS ACTUAL: {0}", lstAnswers[i].status)
                        });
                    }
                    else
                    {
                        fstatus.Spans.Add(new Span
                        {
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.White,
                            Text = lstAnswers[i].status
                        });
                    }

                    lblStatus.FormattedText = fstatus;

                    fdescription.Spans.Add(new Span
                    {
                        FontSize = 14,
                        TextColor = Color.White,
                        Text = lstAnswers[i].reasonDescription
                    });

                    lblReasonDescription.FormattedText = fdescription;

                    // Each answer adds two children, status above description, so three answers
                    // give six children.
                    stkAnswer.Children.Add(lblStatus);
                    stkAnswer.Children.Add(lblReasonDescription);
                }
            }
            catch (HttpRequestException)
            {
                // Hides the indicator here too, so it is not left running while the alert is
                // shown.
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Turns the loading indicator on or off.
        /// </summary>
        /// <param name="onOff">If set to <c>true</c> the indicator is shown and running.</param>
        public void TurnOnOff(bool onOff)
        {
            // Both flags are set so the indicator stops and also takes no visible space.
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
        }
    }
}
