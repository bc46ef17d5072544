/*
 * Runs a page where an employee answers a yes/no health questionnaire for a date, with a
 * temperature and a comment. When configuration allows and nothing is approved yet, the page adds
 * a second shutdown/travel section. OnAppearing loads the standard rows into acsQuestionVwLst,
 * reads a configuration code, then loads the shutdown/travel rows into acsQuestionVwLstVacation.
 * The ST1 row of that section is also appended to the standard list, so it shows in CvQuestions,
 * while ST2 to ST6 are bound to fixed checkboxes. A non-zero headerId on the first row marks a
 * submitted questionnaire and puts the page in read-only mode. BtnSave_Clicked posts one or both
 * sections and reloads.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContQuestionary : ContentPage
    {
        #region PROPERTIES
        /// <summary>
        /// Set only through TurnOnOff, as the inverse of the loading indicator, so bound controls
        /// can react while a call is in progress.
        /// </summary>
        public static readonly BindableProperty IsNotBusyProperty =
            BindableProperty.Create(nameof(IsNotBusy), typeof(Boolean), typeof(ContQuestionary), null, BindingMode.OneWay);

        /// <summary>
        /// True only in answer mode. EnableDisableQuestionary and BtnNew_Clicked set it to true;
        /// DpDate_DateSelected and EnableDisableQuestionary set it to false when a submitted or
        /// past questionnaire is shown.
        /// </summary>
        public static readonly BindableProperty IsControlEnabledProperty =
            BindableProperty.Create(nameof(IsControlEnabled), typeof(Boolean), typeof(ContQuestionary), null, BindingMode.OneWay);

        /// <summary>
        /// Set to true after a submitted questionnaire is loaded and after a save. Set to false
        /// when the page is in answer mode (no submission yet, or after BtnNew_Clicked).
        /// </summary>
        public static readonly BindableProperty DateEnProperty =
            BindableProperty.Create(nameof(DateEn), typeof(Boolean), typeof(ContQuestionary), null, BindingMode.OneWay);

        private bool HasAppeared;


        public bool IsNotBusy { get => (Boolean)GetValue(IsNotBusyProperty); set => SetValue(IsNotBusyProperty, value); }
        public bool IsControlEnabled { get => (Boolean)GetValue(IsControlEnabledProperty); set => SetValue(IsControlEnabledProperty, value); }
        public bool DateEn { get => (Boolean)GetValue(DateEnProperty); set => SetValue(DateEnProperty, value); }

        /// <summary>
        /// Rows shown in CvQuestions. GetQuestionary and GetPastQuestionary replace this collection
        /// with a new one, and GetQuestionaryVacation appends the ST1 row to it, so that row exists
        /// here only after the vacation load has run.
        /// </summary>
        private ObservableCollection<AcsQuestionaryVw> acsQuestionVwLst = new ObservableCollection<AcsQuestionaryVw>();
        /// <summary>
        /// Shutdown/travel rows. It is cleared at the start of each vacation load and stays empty
        /// when the section is hidden. SetValueQ writes the answers into it. BtnSave_Clicked posts
        /// it as a second questionnaire only when it is not empty.
        /// </summary>
        private ObservableCollection<AcsQuestionaryVw> acsQuestionVwLstVacation = new ObservableCollection<AcsQuestionaryVw>();
        private string leg = "";
        /// <summary>
        /// Filled by GetConfRh from the code of the RH parameters. A value of "0" makes
        /// GetQuestionaryVacation hide the section, so it must be loaded before that method runs.
        /// </summary>
        private string vacationQuestAvai = "";
        #endregion
        #region CONSTRUCTOR
        public ContQuestionary()
        {
            InitializeComponent();
            BindingContext = this;

            // Each part is formatted and parsed back separately to rebuild today's date with no
            // time part. The same is done below for seven days ago.
            var tDay = int.Parse(DateTime.Now.ToString("dd"), CultureInfo.InvariantCulture);
            var tMonth = int.Parse(DateTime.Now.ToString("MM"), CultureInfo.InvariantCulture);
            var tYear = int.Parse(DateTime.Now.ToString("yyyy"));

            // AddDays handles month and year rollover. On day 3 of a month, for example, the
            // minimum falls on a day of the previous month.
            var tMinDay = int.Parse(DateTime.Now.AddDays(-7).ToString("dd"), CultureInfo.InvariantCulture);
            var tMinMonth = int.Parse(DateTime.Now.AddDays(-7).ToString("MM"), CultureInfo.InvariantCulture);
            var tMinYear = int.Parse(DateTime.Now.AddDays(-7).ToString("yyyy"), CultureInfo.InvariantCulture);


            // The picker therefore accepts only the last seven days up to today, with both limits
            // at midnight.
            DpDate.MaximumDate = new DateTime(tYear, tMonth, tDay);
            DpDate.MinimumDate = new DateTime(tMinYear, tMinMonth, tMinDay);
        }
        #endregion

        /// <summary>
        /// The order matters. GetConfRh must set vacationQuestAvai before GetQuestionaryVacation
        /// reads it. GetQuestionary must replace acsQuestionVwLst before the vacation load appends
        /// ST1 to it. This runs each time the page appears.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            TurnOnOff(true);
            await GetQuestionary();
            await GetConfRh();
            await GetQuestionaryVacation();
            await GetConf();
            EnableDisableQuestionary();
            TurnOnOff(false);
        }


        /// <summary>
        /// Sets the temperature placeholder to the code of every parameter whose Attribute1 is
        /// "TEXTBOX". If several match, the last one wins. With no match, the placeholder is left
        /// as it is.
        /// </summary>
        private async System.Threading.Tasks.Task GetConf()
        {
            try
            {
                var lService = new CommonService();
                var lParams = await lService.GetParamsModule(AppConstants.QUESTIONARIES);

                foreach (var item in lParams)
                {
                    if (item.Attribute1 == "TEXTBOX")
                    {
                        TxtTemperature.Placeholder = item.code;
                    }
                }
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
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
        /// Only stores the code. GetQuestionaryVacation is where it takes effect.
        /// </summary>
        private async System.Threading.Tasks.Task GetConfRh()
        {
            try
            {
                var lService = new CommonService();
                var lParams = await lService.GetParamsRhsys();

                vacationQuestAvai = lParams.code;


            }
            catch (System.Net.Http.HttpRequestException ex)
            {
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
        /// Loads the standard questionnaire for the picker date and switches between read-only and
        /// answer mode, depending on whether that date already has a submission.
        /// </summary>
        private async System.Threading.Tasks.Task GetQuestionary()
        {
            try
            {
                var tService = new AcsTemperatureService();
                var tAcsQuestService = new AcsQuestionaryVwService();
                var tResultSet = new List<AcsQuestionaryVw>();

                // The service gets the date as a two-digit day, a three-letter invariant English
                // month and a two-digit year, separated by hyphens, with any periods removed.
                string date = DpDate.Date.ToString("dd-MMM-yy", CultureInfo.InvariantCulture).Replace(".", string.Empty);

                tResultSet = await tAcsQuestService.GetStandardQuestionary(date);

                var tAcsTemperatura = await tService.GetAcsTemperature();

                acsQuestionVwLst = new ObservableCollection<AcsQuestionaryVw>(tResultSet);
                CvQuestions.ItemsSource = acsQuestionVwLst;

                // A first row with headerId not 0 means a submission exists for this date. Its
                // comment and the latest temperature of that day are shown, and the page is marked
                // as history.
                if (tResultSet.Count > 0 && tResultSet[0].headerId != 0)
                {
                    TxtComentario.Text = tResultSet[0].comment;

                    // creationDate must match "M/d/yyyy h:mm:ss tt" exactly. Any other format
                    // throws a FormatException, which ends in the generic alert below.
                    var tempoFilter = tAcsTemperatura.Where(x => DateTime.ParseExact(x.creationDate, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture).Date == DpDate.Date).ToList();

                    if (tempoFilter.Count() > 0)
                    {
                        // Sorting by time and taking the first item keeps only the latest reading
                        // of the selected day.
                        foreach (var item in tempoFilter.OrderByDescending(x => DateTime.ParseExact(x.creationDate, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture)).Take(1))
                        {
                            TxtTemperature.Text = (item.temperature).ToString();
                        }
                    }
                    else
                    {
                        // With no reading on that day the field shows "0". Save treats 0 as a
                        // value that needs no range check.
                        TxtTemperature.Text = 0.ToString();
                    }


                    DateEn = true;
                    PillActivate(AppConstants.HISTORICO);

                }
                else
                {
                    // With no submission, every checkbox becomes editable and the page is put in
                    // answer mode.
                    foreach (var item in acsQuestionVwLst)
                    {
                        item.isCheckedEnabled = true;
                    }
                    DateEn = false;
                    PillActivate(AppConstants.RESPONSE_Q);
                }
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async System.Threading.Tasks.Task GetQuestionaryVacation()
        {
            try
            {
                var tTempoService = new AcsTemperatureService();
                var tAcsQuestService = new AcsQuestionaryVwService();
                var tResultSet = new List<AcsQuestionaryVw>();

                // A reload starts with no shutdown/travel section, so one that is not loaded again
                // below is neither shown nor posted with stale rows.
                acsQuestionVwLstVacation.Clear();
                SlVacationQ.IsVisible = false;

                // A result of 1 means the shutdown/travel questionnaire is already approved, and
                // the section then stays hidden.
                var haveAnswered = await tAcsQuestService.CheckIfQuestionaryHasBeenAprobed();

                tResultSet = await tAcsQuestService.GetQuestionaryVacation();

                // When the section is hidden, acsQuestionVwLstVacation stays empty, so a save
                // posts only the standard questionnaire.
                if (vacationQuestAvai == "0" || haveAnswered == 1)
                {
                    // IsVisible is already false at this point. HeightRequest 0 also keeps the
                    // header from taking any space.
                    SlVacationQ.HeightRequest = 0;
                    return;
                }

                if (tResultSet.Count() == 0)
                {
                    SlVacationQ.HeightRequest = 0;
                    return;
                }
                else
                {

                    // The collection is replaced by a new one. The rows are the same objects held
                    // in tResultSet, so the ST1 row added below is shared with acsQuestionVwLst.
                    acsQuestionVwLstVacation = new ObservableCollection<AcsQuestionaryVw>(tResultSet);

                    SlVacationQ.IsVisible = true;

                    // A headerId of 0 means this section has not been submitted yet, so its rows
                    // become editable.
                    if (acsQuestionVwLstVacation.Count() > 0 && acsQuestionVwLstVacation[0].headerId == 0)
                    {
                        foreach (var item in acsQuestionVwLstVacation)
                        {
                            item.isCheckedEnabled = true;
                        }
                    }

                    // Once the section has been submitted, the whole section is disabled and stays
                    // readable only.
                    if (acsQuestionVwLstVacation.Count() > 0 && acsQuestionVwLstVacation[0].headerId != 0)
                    {
                        SlVacationQ.IsEnabled = false;
                    }

                    

                    // Single throws if there is no ST1 row or more than one, and the generic
                    // handler then shows the message. A check on this shared row in CvQuestions
                    // updates the same object that is posted with the vacation section.
                    acsQuestionVwLst.Add(acsQuestionVwLstVacation.Where(x => x.questionCode == AppConstants.ST1).Single());
                    // Copies ST2 to ST6 onto the fixed controls. A questionResp of 0 is No and any
                    // other value is Yes. Setting IsChecked to a new value raises the
                    // CheckedChanged handlers, which also write hasValue back through SetValueQ.
                    foreach (var item in tResultSet)
                    {
                        if (item.questionCode == AppConstants.ST2)
                        {
                            LblSt2.Text = item.question;
                            if (item.questionResp == 0)
                            {
                                LblRes2.Text = AppConstants.NO;
                                ChkRes2.IsChecked = false;
                            }
                            else
                            {
                                LblRes2.Text = AppConstants.SI;
                                ChkRes2.IsChecked = true;
                            }
                        }
                        else if (item.questionCode == AppConstants.ST3)
                        {
                            LblSt3.Text = item.question;
                            if (item.questionResp == 0)
                            {
                                LblRes3.Text = AppConstants.NO;
                                ChkRes3.IsChecked = false;
                            }
                            else
                            {
                                LblRes3.Text = AppConstants.SI;
                                ChkRes3.IsChecked = true;
                            }
                        }
                        else if (item.questionCode == AppConstants.ST4)
                        {
                            LblSt4.Text = item.question;
                            if (item.questionResp == 0)
                            {
                                ChkRes4.IsChecked = false;
                            }
                            else
                            {
                                ChkRes4.IsChecked = true;
                            }
                        }
                        else if (item.questionCode == AppConstants.ST5)
                        {
                            LblSt5.Text = item.question;
                            if (item.questionResp == 0)
                            {
                                ChkRes5.IsChecked = false;
                            }
                            else
                            {
                                ChkRes5.IsChecked = true;
                            }
                        }
                        else if (item.questionCode == AppConstants.ST6)
                        {
                            LblSt6.Text = item.question;
                            if (item.questionResp == 0)
                            {
                                ChkRes6.IsChecked = false;
                            }
                            else
                            {
                                ChkRes6.IsChecked = true;
                            }
                        }
                    }
                }

            }
            catch (System.Net.Http.HttpRequestException ex)
            {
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
        /// Loads a past date picked in DpDate. It differs from GetQuestionary in that it neither
        /// enables checkboxes nor sets DateEn or the label, and it shows temperature 0 when the
        /// date has no submission. It does not append the ST1 row.
        /// </summary>
        private async System.Threading.Tasks.Task GetPastQuestionary()
        {
            try
            {
                var tService = new AcsTemperatureService();
                var tAcsQuestService = new AcsQuestionaryVwService();
                var date = DpDate.Date.ToString("dd-MMM-yy", CultureInfo.InvariantCulture).Replace(".", string.Empty);

                var tResultSet = new List<AcsQuestionaryVw>();

                tResultSet = await tAcsQuestService.GetStandardQuestionary(date);

                var tAcsTemperatura = await tService.GetAcsTemperature();

                acsQuestionVwLst = new ObservableCollection<AcsQuestionaryVw>(tResultSet);
                CvQuestions.ItemsSource = acsQuestionVwLst;

                if (tResultSet.Count > 0 && tResultSet[0].headerId != 0)
                {
                    TxtComentario.Text = tResultSet[0].comment;

                    // The temperature for a past date is taken from the latest reading whose
                    // creation day equals the picked day, in the same way as in GetQuestionary.
                    var tempoFilter = tAcsTemperatura.Where(x => DateTime.ParseExact(x.creationDate, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture).Date == DpDate.Date).ToList();

                    if (tempoFilter.Count() > 0)
                    {
                        foreach (var item in tempoFilter.OrderByDescending(x => DateTime.ParseExact(x.creationDate, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture)).Take(1))
                        {
                            TxtTemperature.Text = System.Convert.ToString(item.temperature);

                        }
                    }
                    else
                    {
                        TxtTemperature.Text = 0.ToString();
                    }

                }
                else
                {
                    TxtTemperature.Text = 0.ToString();
                }
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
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
        /// Validates the inputs, asks for confirmation, builds the standard payload and, when the
        /// shutdown/travel section was loaded, a second payload. It then posts them and reloads
        /// both sections.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                float number = 0;
                // An empty field counts as "0", which means no temperature was given.
                if (String.IsNullOrEmpty(TxtTemperature.Text))
                {
                    TxtTemperature.Text = "0";
                }

                if (!float.TryParse(TxtTemperature.Text, out number))
                {
                    await DisplayAlert("Aviso", "El valor proporcionado en la " + leg + " no es valido", "OK");
                    return;
                }

                // Zero passes. Any other value must lie between 35 and 42 inclusive, so 34.9 and
                // 42.1 are rejected and 42 is accepted.
                if (number != 0 && (!(number >= 35) || !(number <= 42)))
                {
                    await DisplayAlert("Valor de " + leg + " invalido", "El valor de " + leg + " no esta dentro del rango válido.", "OK");
                    return;
                }
                // When ST3 is answered Yes, one of the three return options (ST4, ST5 or ST6) has
                // to be chosen.
                if (ChkRes3.IsChecked && (!ChkRes4.IsChecked && !ChkRes5.IsChecked && !ChkRes6.IsChecked))
                {
                    await DisplayAlert("Aviso", "Ingresar una fecha de regreso", "OK");
                    return;
                }

                var answ = await this.DisplayAlert("Confirmación", "¿Deseas enviar tu cuestionario?", "Si", "No");
                /* in case the user selected "Si"*/
                if (answ != true)
                {
                    return;
                }

                var tService = new AcsQuestionaryService();
                AcsQuestionHdr tAcsQuestHdrST = new AcsQuestionHdr();
                AcsQuestionHdr tAcsQuestionHdr = new AcsQuestionHdr();
                AcsQuestionary tAcsQuestionary = new AcsQuestionary();
                AcsQuestionary tAcsQuestionaryST = new AcsQuestionary();
                List<AcsQuestionDtl> tAcsQuestDtlLst = new List<AcsQuestionDtl>();
                List<AcsQuestionDtl> tAcsQuestDtlLstST = new List<AcsQuestionDtl>();
                float totalPoints = 0;
                float totalPointsST = 0;
                string resultMessage = "";

                // Two headers are built from the same inputs. tAcsQuestionHdr goes with the
                // standard questionnaire and tAcsQuestHdrST with the shutdown/travel one, so each
                // can carry its own points total and hdrId.
                tAcsQuestHdrST.empNumber = int.Parse(User.employeeNumber);
                tAcsQuestHdrST.comments = TxtComentario.Text;
                tAcsQuestHdrST.temperature = float.Parse(TxtTemperature.Text);


                tAcsQuestionHdr.empNumber = int.Parse(User.employeeNumber);
                tAcsQuestionHdr.comments = TxtComentario.Text;
                tAcsQuestionHdr.temperature = float.Parse(TxtTemperature.Text);


                TurnOnOff(true);
                // The ST1 row sits in this list only for display. Its answer is copied into
                // acsQuestionVwLstVacation and is kept out of the standard details.
                foreach (var item in acsQuestionVwLst)
                {
                    if (item.questionCode == AppConstants.ST1)
                    {
                        SetValueQ(item.questionCode, item.hasValue);
                    }
                    else
                    {
                        AcsQuestionDtl tAcsQuestDtl = new AcsQuestionDtl();

                        // The total counts only checked rows. For example, two checked rows worth
                        // 2 and 3 give a questionaryCal of 5.
                        if (item.hasValue)
                        { totalPoints += item.pointsVal; }

                        // The row with questionId 1 carries the temperature as its response
                        // instead of 1 or 0.
                        if (item.questionId == 1)
                        {
                            if (String.IsNullOrEmpty(TxtTemperature.Text))
                            {
                                tAcsQuestDtl.questionResp = 0;
                            }
                            else
                            {
                                tAcsQuestDtl.questionResp = float.Parse(TxtTemperature.Text);
                            }
                        }
                        else
                        {
                            tAcsQuestDtl.questionResp = item.hasValue ? 1 : 0;
                        }

                        tAcsQuestDtl.questionId = item.questionId;
                        tAcsQuestDtl.dtlId = item.dtlId;
                        // questionValue is set only for checked rows. Unchecked rows keep the
                        // default of AcsQuestionDtl.
                        if (item.hasValue) { tAcsQuestDtl.questionValue = float.Parse(item.pointsVal.ToString()); }
                        tAcsQuestDtl.questionComment = "";

                        tAcsQuestDtlLst.Add(tAcsQuestDtl);
                    }


                }



                tAcsQuestionary.questionHdr = tAcsQuestionHdr;

                tAcsQuestionary.questionHdr.questionaryCal = totalPoints;

                tAcsQuestionary.questionDtl = tAcsQuestDtlLst;
                tAcsQuestionary.typeQuestionary = AppConstants.STANDARD;



                // When the shutdown/travel rows exist, both questionnaires go in one call,
                // standard first. Otherwise only the standard one is posted.
                if (acsQuestionVwLstVacation.Count > 0)
                {
                    foreach (var itemST in acsQuestionVwLstVacation)
                    {
                        AcsQuestionDtl tAcsQuestDtlST = new AcsQuestionDtl();
                        if (itemST.hasValue)
                        { totalPointsST += itemST.pointsVal; }



                        tAcsQuestDtlST.questionResp = itemST.hasValue ? 1 : 0;


                        tAcsQuestDtlST.questionId = itemST.questionId;
                        tAcsQuestDtlST.dtlId = itemST.dtlId;
                        if (itemST.hasValue) { tAcsQuestDtlST.questionValue = float.Parse(itemST.pointsVal.ToString()); }
                        tAcsQuestDtlST.questionComment = "";

                        tAcsQuestDtlLstST.Add(tAcsQuestDtlST);


                    }






                    tAcsQuestionaryST.questionHdr = tAcsQuestHdrST;
                    // The hdrId comes from the loaded rows and is 0 when this section has not been
                    // submitted before.
                    tAcsQuestionaryST.questionHdr.hdrId = acsQuestionVwLstVacation[0].headerId;
                    tAcsQuestionaryST.questionHdr.questionaryCal = totalPointsST;

                    tAcsQuestionaryST.questionDtl = tAcsQuestDtlLstST;
                    tAcsQuestionaryST.typeQuestionary = AppConstants.SHUTDOWN_TRAVEL;

                    List<AcsQuestionary> lstQuestion = new List<AcsQuestionary>();

                    lstQuestion.Add(tAcsQuestionary);
                    lstQuestion.Add(tAcsQuestionaryST);

                    resultMessage = await tService.PostQuestionaryBytypeTwo(lstQuestion);
                }
                else
                {
                    resultMessage = await tService.PostQuestionary(tAcsQuestionary);
                }


                // The reload picks up the new headerId values and switches to read-only mode.
                // GetConfRh is not run again, so vacationQuestAvai keeps the value loaded when the
                // page appeared.
                await GetQuestionary();
                await GetQuestionaryVacation();

                EnableDisableQuestionary();
                TurnOnOff(false);
                DateEn = true;
                await DisplayAlert("Aviso", resultMessage, "OK");


            }
            catch (System.Net.Http.HttpRequestException ex)
            {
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
        /// Starts a new questionnaire for today after a past or submitted one has been viewed. It
        /// clears the answers locally and switches to answer mode without calling the server.
        /// </summary>
        private async void BtnNew_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The handler is detached while the date is reset, so the change does not start
                // DpDate_DateSelected and reload the questionnaire as history.
                DpDate.DateSelected -= DpDate_DateSelected;
                DpDate.Date = DateTime.Now;
                DpDate.DateSelected += DpDate_DateSelected;

                // The answers and headerId are reset so that EnableDisableQuestionary and the save
                // treat these rows as new. ST1 keeps its answer, because it belongs to the
                // shutdown/travel section.
                foreach (var item in acsQuestionVwLst)
                {
                    if (item.questionCode != AppConstants.ST1)
                    {
                        item.headerId = 0;
                        item.hasValue = false;
                        item.legend = item.hasValue ? AppConstants.SI : AppConstants.NO;
                    }

                }

                // The shutdown/travel section is editable again, apart from ST1.
                if(acsQuestionVwLstVacation != null && acsQuestionVwLstVacation.Count > 0)
                {
                    SlVacationQ.IsEnabled = true;
                    foreach (var item in acsQuestionVwLstVacation)
                    {
                        if (item.questionCode != AppConstants.ST1)
                        {
                            item.isCheckedEnabled = true;
                        }

                    }
                }

                

                TxtTemperature.Text = String.Empty;
                TxtComentario.Text = String.Empty;
                BtnNew.IsEnabled = false;
                BtnNew.IsVisible = false;

                BtnSave.IsEnabled = true;
                BtnSave.IsVisible = true;
                IsControlEnabled = true;
                DateEn = false;

                // This second pass also enables ST1 in CvQuestions, which the pass above skips.
                foreach (var item in acsQuestionVwLst)
                {
                    item.isCheckedEnabled = true;
                }

                PillActivate(AppConstants.RESPONSE_Q);
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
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
        /// Handles the checkboxes in CvQuestions. It finds the row by questionId, stores the answer
        /// and its Yes/No legend, and stops at the first match.
        /// </summary>
        private async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                var checkbox = (CheckBox)sender;
                var oModel = checkbox.BindingContext as AcsQuestionaryVw;

                if (oModel != null)
                {
                    foreach (var item in acsQuestionVwLst)
                    {
                        if (item.questionId == oModel.questionId)
                        {
                            item.hasValue = checkbox.IsChecked;
                            item.legend = item.hasValue ? AppConstants.SI : AppConstants.NO;
                            return;
                        }
                    }
                }
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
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
        /// Any picked date is shown in read-only history mode, even when it has no submission. The
        /// New button is the way to answer again.
        /// </summary>
        private async void DpDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                TurnOnOff(true);
                await GetPastQuestionary();
                TurnOnOff(false);

                BtnNew.IsEnabled = true;
                BtnNew.IsVisible = true;
                BtnSave.IsEnabled = false;
                BtnSave.IsVisible = false;
                IsControlEnabled = false;

                PillActivate(AppConstants.HISTORICO);
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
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
        /// ST2 is a plain yes/no answer. The label follows the box, and the answer goes into the
        /// shutdown/travel rows.
        /// </summary>
        private void ChkRes2_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var tChk = (CheckBox)sender;

            if (tChk.IsChecked)
            {
                LblRes2.Text = AppConstants.SI;
            }
            else
            {
                LblRes2.Text = AppConstants.NO;
            }
            SetValueQ(AppConstants.ST2, tChk.IsChecked);
        }

        /// <summary>
        /// Answering Yes clears all three return options, so the user has to choose one again.
        /// Answering No hides those options and resets their answers.
        /// </summary>
        private void ChkRes3_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var tChk = (CheckBox)sender;

            if (tChk.IsChecked)
            {
                LblRes3.Text = AppConstants.SI;
                Slreturningdays.IsVisible = true;
                // Unchecking these boxes raises their handlers, but those handlers act only when a
                // box becomes checked.
                ChkRes4.IsChecked = false;
                ChkRes6.IsChecked = false;
                ChkRes5.IsChecked = false;
            }
            else
            {
                LblRes3.Text = AppConstants.NO;
                Slreturningdays.IsVisible = false;
                // The boxes are hidden here, so the answers are cleared directly in the rows
                // rather than by unchecking the boxes.
                SetValueQ(AppConstants.ST4, false);
                SetValueQ(AppConstants.ST5, false);
                SetValueQ(AppConstants.ST6, false);
            }
            SetValueQ(AppConstants.ST3, tChk.IsChecked);
        }

        /// <summary>
        /// ChkRes4, ChkRes5 and ChkRes6 work as a group where only one can be chosen. Only a check
        /// acts: it unchecks the other two boxes and writes all three answers, so that only the
        /// checked one is true.
        /// </summary>
        private void ChkRes4_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var tChk = (CheckBox)sender;

            if (tChk.IsChecked)
            {
                ChkRes5.IsChecked = false;
                ChkRes6.IsChecked = false;
                SetValueQ(AppConstants.ST4, tChk.IsChecked);
                SetValueQ(AppConstants.ST5, false);
                SetValueQ(AppConstants.ST6, false);
            }

        }

        private void ChkRes5_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var tChk = (CheckBox)sender;

            if (tChk.IsChecked)
            {
                ChkRes4.IsChecked = false;
                ChkRes6.IsChecked = false;
                SetValueQ(AppConstants.ST4, false);
                SetValueQ(AppConstants.ST5, tChk.IsChecked);
                SetValueQ(AppConstants.ST6, false);
            }
        }

        private void ChkRes6_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var tChk = (CheckBox)sender;

            if (tChk.IsChecked)
            {
                ChkRes4.IsChecked = false;
                ChkRes5.IsChecked = false;

                SetValueQ(AppConstants.ST4, false);
                SetValueQ(AppConstants.ST5, false);
                SetValueQ(AppConstants.ST6, tChk.IsChecked);

            }
        }

        #region METHODS

        /// <summary>
        /// Shows or hides the spinner and keeps IsNotBusy as its inverse. Every error handler calls
        /// it with false, so the page is never left busy after an alert.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            IsNotBusy = !onOff;
        }

        /// <summary>
        /// The mode depends only on the headerId of the first standard row. A non-zero value shows
        /// New and locks the controls, while 0 or an empty list shows Save and unlocks them.
        /// </summary>
        public void EnableDisableQuestionary()
        {
            if (acsQuestionVwLst.Count > 0 && acsQuestionVwLst[0].headerId != 0)
            {
                BtnNew.IsEnabled = true;
                BtnNew.IsVisible = true;
                BtnSave.IsEnabled = false;
                BtnSave.IsVisible = false;
                IsControlEnabled = false;
            }
            else
            {
                BtnNew.IsEnabled = false;
                BtnNew.IsVisible = false;
                BtnSave.IsEnabled = true;
                BtnSave.IsVisible = true;
                IsControlEnabled = true;
            }
        }

        /// <summary>
        /// Sets the legend label. The callers pass either the history text or the answer text.
        /// </summary>
        public void PillActivate(string txtLegend)
        {
            LblLegend.Text = txtLegend;
        }

        /// <summary>
        /// Sets hasValue on every shutdown/travel row with the given code. An unknown code, or an
        /// empty section, changes nothing.
        /// </summary>
        public void SetValueQ(string codeQ, bool resp)
        {
            var result = acsQuestionVwLstVacation.Where(x => x.questionCode == codeQ);
            foreach (var item in result)
            {
                item.hasValue = resp;
            }
        }
        #endregion
    }
}
