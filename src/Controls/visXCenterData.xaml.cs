/*
 * Shows a grid of parameter rows and, for the selected row, builds a panel of input controls
 * (radio buttons, check boxes, text and numeric entries, date pickers) from the shared detail
 * list. Each control carries its detail Number in AutomationId. SaveXData turns the checked or
 * filled controls into a JSON list stored in the row's ValueText. SaveAllXData then merges every
 * row's list into xCenterJSONData, which GetXCenterAllData returns. The IsRead flag stops saving
 * while stored JSON is being written back into freshly built controls. RefreshXCenterData is the
 * outside entry point, and it expects GetMid, XCentList and JsonsText to be set before it is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using lanreTor.Models;
using lanreTor.Res;
using lanreTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class visXCenterData : ContentView
    {
        /// <summary>
        /// Passed to GetMatXCenter in ReadDataXCenter to pick which parameter rows are listed.
        /// </summary>
        public int GetMid = 0;
        public int GetAid = 0;
        /// <summary>
        /// Last JSON written by SaveXData for the selected row, the same text that goes into that
        /// row's ValueText.
        /// </summary>
        public string JsonText { get; set; }
        /// <summary>
        /// Saved answers of all rows as one JSON list; FullMyGridRowsDataXCenter splits it by Row
        /// and Type into each row's ValueText.
        /// </summary>
        public string JsonsText { get; set; }
        /// <summary>
        /// Answers of the selected row only: rebuilt from the controls in SaveXData, or replaced by
        /// the deserialized ValueText before ReadDataChildren reads it.
        /// </summary>
        public List<XCenterJson> JsonObj { get; set; } = new List<XCenterJson>();
        /// <summary>
        /// Merged answers of every row, rebuilt on each SaveAllXData call.
        /// </summary>
        public List<XCenterJson> JsonObjs { get; set; } = new List<XCenterJson>();
        /// <summary>
        /// JSON list of LookupItemId; when it holds anything other than an empty list, only rows
        /// whose Id appears in it stay Visible.
        /// </summary>
        public string XCentList { get; set; }
        /// <summary>
        /// While true, SaveXData returns at once, so change events fired by filling controls from
        /// stored JSON do not overwrite the row's ValueText.
        /// </summary>
        public bool IsRead { get; set; }//have been read procces

        private ViewModels.visXCenterDataModel _viewModel;

        /// <summary>
        /// Replaced by a new collection in each ReadDataXCenter call and bound as the grid's
        /// ItemsSource; the detail panel works from this list.
        /// </summary>
        private ObservableCollection<VisXCenterData> _userGridListXCenter;
        public ObservableCollection<VisXCenterData> UserGridListXCenter
        {
            get { return _userGridListXCenter; }
            set { _userGridListXCenter = value; }
        }

        /// <summary>
        /// Registered under the name "UserGridList" with an empty change callback, so setting it
        /// stores the value but reloads nothing; the grid itself is filled from
        /// UserGridListXCenter.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: "UserGridList",
            returnType: typeof(System.Collections.IEnumerable),
            declaringType: typeof(VisXCenterData),
            defaultBindingMode: BindingMode.OneWay,
            defaultValue: null,
            propertyChanged: OnItemsSourceChanged);

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {

        }
        public System.Collections.IEnumerable UserGridList
        {
            get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Both load calls start without await, so the constructor goes on before
        /// clsCommon.XCenters and XCenterDetails are filled; each call first resets its list to
        /// empty.
        /// </summary>
        public visXCenterData()
        {
            InitializeComponent();

            BindingContext = _viewModel = new ViewModels.visXCenterDataModel();

            // The service is kept in a static shared field and resolved only when it has not been
            // set yet.
            if (clsCommon.appService == null)
            {
                clsCommon.appService = DependencyService.Get<MainService>();
            }
            LoadXCenterData();
            LoadXCenterDetailsData();

            MyXCenterGridControl.ItemTapped += MyXCenterGridControl_ItemTapped;
            // Panels are sized from the main page height: with a height of 800, the grid panel
            // gets 280 and the detail panel 400.
            double h = Application.Current.MainPage.Height;
            xPanel1.HeightRequest = h * 35 / 100;
            xPanel2.HeightRequest = h * 50 / 100;
        }

        /// <summary>
        /// Stores the tapped row as the selection, then rebuilds the detail panel for it.
        /// </summary>
        private void MyXCenterGridControl_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            VisXCenterData mats = e.Item as VisXCenterData;
            _viewModel.MyItemSelected = mats;

            MyGridRowClicked();
        }
        /// <summary>
        /// Clears the detail panel and creates one control per detail entry whose XId equals the
        /// selected row's Id, choosing the control kind from the row's Type. It then restores any
        /// answers saved in ValueText and runs SaveXData. That last step regenerates ValueText and
        /// the merged JSON from what the controls now show. Any exception is swallowed after
        /// lowering IsRead.
        /// </summary>
        private void MyGridRowClicked()
        {
            try
            {
                // With no selection listitm is null and aid stays 0, so only details with XId 0
                // would match.
                VisXCenterData listitm = _viewModel.MyItemSelected as VisXCenterData;
                int col_no = 1;
                // Raised so that events fired while controls are created and filled do not trigger
                // saves; it is lowered after the restore and in the catch.
                IsRead = true;
                JsonObj = new List<XCenterJson>();
                int aid = 0;
                if (_viewModel.MyItemSelected != null)
                {
                    aid = listitm.Id;
                }
                if (UserGridListXCenter == null) { return; }
                if (UserGridListXCenter.Count==0) { return; }
                // Removes the previous row's controls so that save and restore only see this row's
                // inputs.
                xDetailsRow.Children.Clear();

                if (clsCommon.XCenterDetails.Count > 0)
                {
                    List<VisXCenterDetails> FltLRow = clsCommon.XCenterDetails.Where(xd => xd.XId == aid).ToList();
                    if (FltLRow != null)
                    {
                        int i = 0;
                        // An XMatrix row adds no controls. For the other kinds, ClassId is a
                        // prefix plus the running index i, and AutomationId holds the detail
                        // Number that save and restore use as the entry Id.
                        switch (listitm.Type)
                        {
                            case (int)VisXParamType.XMatrix:
                                break;
                            case (int)VisXParamType.Radio:
                                foreach (var item in FltLRow)
                                {
                                    // Sty_Ar selects the ANa caption, otherwise ENa; the same
                                    // choice is made for every caption below.
                                    var radio = new RadioButton { Content = clsModule.Sty_Ar ? item.ANa : item.ENa, FontSize = 14, FontAttributes = FontAttributes.Bold, Margin = new Thickness(5), TextColor = Color.Blue };
                                    radio.ClassId = "xDetailsRowOpt" + i.ToString();
                                    radio.AutomationId = item.Number.ToString();
                                    RadioButton butn = radio;
                                    // Checking or unchecking a radio button saves the whole panel
                                    // through child_stack_click1.
                                    butn.CheckedChanged += child_stack_click1;
                                    xDetailsRow.Children.Add(butn);
                                    i++;
                                }
                                break;
                            case (int)VisXParamType.CheckBox:
                                foreach (var item in FltLRow)
                                {
                                    // A check box has no text of its own, so a separate label is
                                    // placed beside it.
                                    var radio = new CheckBox { Margin = new Thickness(5), Color = Color.Blue };
                                    radio.ClassId = "xDetailsRowChk" + i.ToString();
                                    radio.AutomationId = item.Number.ToString();
                                    CheckBox butn = radio;
                                    var lab1 = new Label
                                    {
                                        Text = clsModule.Sty_Ar ? item.ANa : item.ENa,
                                        FontSize = 14,
                                        FontAttributes = FontAttributes.Bold,
                                        TextColor = Color.Blue,
                                        Margin = new Thickness(5, 0, 5, 0)
                                    };
                                    Label lab = lab1;
                                    butn.CheckedChanged += child_stack_click2;
                                    // The box and its label share one horizontal row, so
                                    // xDetailsRow holds StackLayouts here instead of check boxes
                                    // directly.
                                    var orow = new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal
                                    };
                                    orow.Children.Add(butn);
                                    orow.Children.Add(lab);
                                    var oherow = orow;
                                    xDetailsRow.Children.Add(oherow);
                                    i++;
                                }
                                break;
                            case (int)VisXParamType.Text:
                                foreach (var item in FltLRow)
                                {
                                    var lab1 = new Label
                                    {
                                        Text = clsModule.Sty_Ar ? item.ANa : item.ENa,
                                        FontSize = 14,
                                        FontAttributes = FontAttributes.Bold,
                                        Margin = new Thickness(0, 0, 0, 0)
                                    };
                                    Label lab = lab1;

                                    var box1 = new Entry
                                    {
                                        FontSize = 14,
                                        TextColor = Color.Blue,
                                        Margin = new Thickness(5, 0, 5, 0)
                                    };
                                    box1.ClassId = "xDetailsRowTextBox" + i.ToString();
                                    box1.AutomationId = item.Number.ToString();
                                    box1.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    Entry box = box1;
                                    // Text entries save on every text change.
                                    box.TextChanged += child_stack_click3;

                                    xDetailsRow.Children.Add(lab);
                                    xDetailsRow.Children.Add(box);
                                    i++;
                                }
                                break;
                            case (int)VisXParamType.Numeric:
                                foreach (var item in FltLRow)
                                {
                                    var lab1 = new Label
                                    {
                                        Text = clsModule.Sty_Ar ? item.ANa : item.ENa,
                                        FontSize = 14,
                                        FontAttributes = FontAttributes.Bold,
                                        Margin = new Thickness(0, 0, 0, 0)
                                    };
                                    Label lab = lab1;

                                    var box1 = new Entry
                                    {
                                        FontSize = 14,
                                        TextColor = Color.Blue,
                                        Keyboard = Keyboard.Numeric,               
                                        Margin = new Thickness(5, 0, 5, 0)
                                    };
                                    box1.ClassId = "xDetailsRowNumericBox" + i.ToString();
                                    box1.AutomationId = item.Number.ToString();
                                    box1.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    Entry box = box1;
                                    // Numeric entries save only when focus leaves the box, not on
                                    // each keystroke.
                                    box.Unfocused += child_stack_click4;

                                    xDetailsRow.Children.Add(lab);
                                    xDetailsRow.Children.Add(box);
                                    i++;
                                }
                                break;
                            case (int)VisXParamType.Date:
                                foreach (var item in FltLRow)
                                {
                                    var lab1 = new Label
                                    {
                                        Text = clsModule.Sty_Ar ? item.ANa : item.ENa,
                                        FontSize = 14,
                                        FontAttributes = FontAttributes.Bold,
                                        Margin = new Thickness(0, 0, 0, 0)
                                    };
                                    Label lab = lab1;

                                    // SaveXData records any date other than DateTime.MinValue, so
                                    // a picker still at its initial date is written too.
                                    var pick1 = new DatePicker
                                    {                                        
                                        Margin = new Thickness(5, 0, 5, 0)
                                    };
                                    pick1.ClassId = "xDetailsRowDatePicker" + i.ToString();
                                    pick1.AutomationId = item.Number.ToString();
                                    pick1.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    DatePicker pick = pick1;
                                    pick.DateSelected += child_stack_click5;

                                    xDetailsRow.Children.Add(lab);
                                    xDetailsRow.Children.Add(pick);
                                    i++;
                                }
                                break;
                        }
                    }
                    col_no++;
                }

                // Answers saved earlier for this row are restored only when its ValueText is
                // non-empty; the list becomes JsonObj for ReadDataChildren.
                if (clsDbase.ToString(listitm.ValueText) != "")
                {
                    List<XCenterJson> tempJsonObj = JsonSerializer.Deserialize<List<XCenterJson>>(listitm.ValueText);
                    JsonObj = tempJsonObj;
                    ReadDataChildren();
                }

                IsRead = false;//stop read proccess 

                // Runs after restoring, so ValueText and the merged JSON match what the controls
                // now show, including any date picker's initial date.
                SaveXData();
            }
            catch (Exception ex)
            {
                IsRead = false;//stop read proccess 
            }
        }

        /// <summary>
        /// Every control event below funnels into SaveXData, which rebuilds the selected row's
        /// answers from all controls in the panel.
        /// </summary>
        private async void child_stack_click5(object sender, DateChangedEventArgs e)
        {
            await SaveXData();
        }

        private async void child_stack_click4(object sender, FocusEventArgs e)
        {
            await SaveXData();
        }

        private async void child_stack_click3(object sender, TextChangedEventArgs e)
        {
            await SaveXData();
        }

        private async void child_stack_click2(object sender, CheckedChangedEventArgs e)
        {
            // ValueText is blanked first; SaveXData then writes it again from the current panel.
            _viewModel.MyItemSelected.ValueText = "";
            await SaveXData();
        }

        private async void child_stack_click1(object sender, CheckedChangedEventArgs e)
        {
            _viewModel.MyItemSelected.ValueText = "";
            await SaveXData();
        }

        /// <summary>
        /// Writes JsonObj back into the panel's controls, matching each control's AutomationId
        /// against an entry Id that has the right Type. For example, a radio button tagged "3" is
        /// checked when JsonObj holds {Id 3, Type Radio}. A date is applied only if its text
        /// parses, which the "yyyy-MM-dd" form written by SaveXData does. Errors are swallowed, and
        /// IsRead is lowered in finally.
        /// </summary>
        private void ReadDataChildren()
        {
            if (JsonObj == null)
            {
                return;
            }
            IsRead = true;//start read proccess
            int aid = _viewModel.MyItemSelected.Id;
            try
            {
                // Flattens check-box rows so that every input control is visited once.
                foreach (View chld in xDetailsRow.Children.SelectMany(c => c is StackLayout row ? row.Children : new[] { c }))
                {
                    switch (chld)
                    {
                        case RadioButton rad:
                            var findRa = JsonObj.FirstOrDefault(e => e.Id == clsDbase.ToInt32(rad.AutomationId)
                                                                && e.Type == (int)VisXParamType.Radio);
                            // A match only ever sets the control to checked; unmatched controls
                            // keep their current state.
                            if (findRa != null) rad.IsChecked = true;

                            break;
                        case CheckBox chk:
                            var findCh = JsonObj.FirstOrDefault(e => e.Id == clsDbase.ToInt32(chk.AutomationId)
                                                                && e.Type == (int)VisXParamType.CheckBox);
                            if (findCh != null) chk.IsChecked = true;

                            break;
                        case Entry ent:
                            // Text and Numeric entries are looked up here, which matches how
                            // SaveXData tags a non-blank Entry by its row type.
                            var findTx = JsonObj.FirstOrDefault(e => e.Id == clsDbase.ToInt32(ent.AutomationId)
                                                                && (e.Type == (int)VisXParamType.Text || e.Type == (int)VisXParamType.Numeric));
                            if (findTx != null) ent.Text = findTx.Text;

                            break;
                        case DatePicker dp:
                            var findDa = JsonObj.FirstOrDefault(e => e.Id == clsDbase.ToInt32(dp.AutomationId)
                                                                && e.Type == (int)VisXParamType.Date);
                            if (findDa != null)
                            {
                                if (DateTime.TryParse(findDa.Text, out DateTime dt))
                                {
                                    dp.Date = dt;
                                }
                            }
                            break;
                        case Picker cpo:
                            var findPi = JsonObj.FirstOrDefault(e => e.Id == clsDbase.ToInt32(cpo.AutomationId)
                                                                && e.Type == 6);

                            break;
                    }
                }
            }
            catch (Exception er) { }
            finally
            {
                IsRead = false;//end of read proccess
            }
        }

        // save changing in x center parameters
        private async System.Threading.Tasks.Task SaveXData()
        {
            // Skips saving while the panel is being filled from stored JSON.
            if (IsRead) { return; }

            // Rebuilt from scratch, so an unchecked or cleared control simply drops out of the
            // row's list; every entry gets the selected row's Id as Row.
            JsonObj = new List<XCenterJson>();
            VisXCenterData listitm = _viewModel.MyItemSelected as VisXCenterData;
            JsonText = "";
            int i = 0;

            // Each check box sits in its own row beside its label, so the rows' children are read too.
            foreach (View chld in xDetailsRow.Children.SelectMany(c => c is StackLayout row ? row.Children : new[] { c }))
            {
                switch (chld)
                {
                    case RadioButton rad:
                        if (rad.IsChecked)
                        {
                            // A checked button is stored with Text "True"; unchecked buttons leave
                            // no entry.
                            JsonObj.Add(new XCenterJson
                            {
                                Id = clsDbase.ToInt32(rad.AutomationId),
                                Type = (int)VisXParamType.Radio,
                                Text = rad.IsChecked.ToString(),
                                Row = listitm.Id
                            });
                        }
                        break;
                    case CheckBox chk:
                        if (chk.IsChecked)
                        {
                            JsonObj.Add(new XCenterJson
                            {
                                Id = clsDbase.ToInt32(chk.AutomationId),
                                Type = (int)VisXParamType.CheckBox,
                                Text = chk.IsChecked.ToString(),
                                Row = listitm.Id
                            });
                        }
                        break;
                    case Entry ent:
                        // Non-blank text of a non-numeric row is stored here as Type Text;
                        // numeric rows go to the numeric branch below.
                        if (listitm.Type != (int)VisXParamType.Numeric && !string.IsNullOrWhiteSpace(ent.Text))
                        {
                            JsonObj.Add(new XCenterJson
                            {
                                Id = clsDbase.ToInt32(ent.AutomationId),
                                Type = (int)VisXParamType.Text,
                                Text = ent.Text,
                                Row = listitm.Id
                            });
                        }
                        //for numeric
                        else if (double.TryParse(ent.Text, out double num) && num != 0)
                        {
                            // On a Numeric row, "12.50" parses to 12.5 and is stored as "12.5",
                            // while "0", blank or "abc" add nothing.
                            JsonObj.Add(new XCenterJson
                            {
                                Id = clsDbase.ToInt32(ent.AutomationId),
                                Type = (int)VisXParamType.Numeric,
                                Text = num.ToString(),
                                Row = listitm.Id
                            });
                        }
                        break;
                    case DatePicker dp:
                        // Written as year-month-day so that ReadDataChildren can parse it back.
                        if (dp.Date != DateTime.MinValue)
                        {
                            JsonObj.Add(new XCenterJson
                            {
                                Id = clsDbase.ToInt32(dp.AutomationId),
                                Type = (int)VisXParamType.Date,
                                Text = dp.Date.ToString("yyyy-MM-dd"),
                                Row = listitm.Id
                            });
                        }
                        break;
                    case Picker cpo:
                        break;
                }
                i++;
            }

            // With nothing checked or filled this gives an empty JSON list, which SaveAllXData and
            // FullMyGridRowsDataXCenter treat as no data.
            JsonText = JsonSerializer.Serialize<List<XCenterJson>>(JsonObj);
            listitm.ValueText = JsonText;
            //list all data in the entity 
            xCenterJSONData.Text = await SaveAllXData();
        }
        /// <summary>
        /// Deserializes every row's ValueText, skipping empty text and the empty list, and appends
        /// each entry not already present with the same Id, Type and Row. The first copy is kept.
        /// For example, row 7 holding one radio answer and row 9 holding one text answer merge into
        /// a list of two. Any failure, such as a null row list or malformed JSON, yields an empty
        /// string.
        /// </summary>
        private async System.Threading.Tasks.Task<string> SaveAllXData()
        {
            try
            {
                JsonObjs = new List<XCenterJson>();
                for (int i = 0; i < UserGridListXCenter.Count; i++)
                {
                    string jsonText = UserGridListXCenter[i].ValueText;
                    if (!string.IsNullOrEmpty(jsonText) && jsonText != "[]")
                    {
                        List<XCenterJson> tempJsonObj = JsonSerializer.Deserialize<List<XCenterJson>>(jsonText);
                        if (tempJsonObj != null)
                        {
                            foreach (var obj in tempJsonObj)
                            {
                                //first time without data
                                var findsel = JsonObjs.Where(l => l.Id == obj.Id && l.Type == obj.Type && l.Row == obj.Row).FirstOrDefault();
                                if (findsel == null) { JsonObjs.Add(obj); }
                            }
                        }
                    }
                }
                return await System.Threading.Tasks.Task.FromResult(JsonSerializer.Serialize<List<XCenterJson>>(JsonObjs));
            }
            catch
            {
                return await System.Threading.Tasks.Task.FromResult("");
            }
        }


        /// <summary>
        /// Rebuilds columns and rows, waits for the row load, and applies visibility and stored
        /// answers. It then selects the first row and builds its panel, so GetMid, XCentList and
        /// JsonsText must already be set.
        /// </summary>
        public async void RefreshXCenterData()
        {
            ReadVisGridData();
            await ReadDataXCenter();
            FullMyGridRowsDataXCenter();

            // The loop only takes the first row, which becomes the selection whose panel is
            // rebuilt.
            if (UserGridListXCenter.Count > 0)
            {
                foreach (var listt in UserGridListXCenter)
                {
                    _viewModel.MyItemSelected = listt;
                    break;
                }
                MyGridRowClicked();
            }
        }
        /// <summary>
        /// Runs two independent passes over the rows. When XCentList is non-empty, every row is
        /// hidden and then rows whose Id appears in it are shown again. When JsonsText is
        /// non-empty, its entries are split so that each row gets those with its own Id as Row and
        /// its own Type. Each pass ends by rebuilding the currently selected row's panel.
        /// </summary>
        private void FullMyGridRowsDataXCenter()
        {
            if (!string.IsNullOrEmpty(XCentList) && XCentList!= "[]")//for monitor
            {
                for (int i = 0; i < UserGridListXCenter.Count; i++)
                {
                    // Everything is hidden first, so only Ids listed in XCentList end up visible.
                    UserGridListXCenter[i].Visible = false;
                }
                //for monitor
                if (!string.IsNullOrEmpty(XCentList))
                {
                    List<LookupItemId> tempLookup = JsonSerializer.Deserialize<List<LookupItemId>>(XCentList);
                    if (tempLookup != null)
                    {
                        for (int j = 0; j < UserGridListXCenter.Count; j++)
                        {
                            int row = UserGridListXCenter[j].Id;
                            // Rows with a negative Id are never shown again in this pass.
                            if (row >= 0)
                            {
                                List<LookupItemId> chk = tempLookup.Where(j => j.Id == row).ToList();
                                if (chk != null)
                                {
                                    if (chk.Count > 0)
                                    {
                                        UserGridListXCenter[j].Visible = true;
                                    }
                                }
                            }
                        }
                    }
                }
                MyGridRowClicked(); //refresh current row
            }

            //for record
            if (!string.IsNullOrEmpty(JsonsText) && JsonsText != "[]")//for record
            {
                List<XCenterJson> tempJsonObj = JsonSerializer.Deserialize<List<XCenterJson>>(JsonsText);
                if (tempJsonObj != null)
                {
                    for (int j = 0; j < UserGridListXCenter.Count; j++)
                    {
                        int row = UserGridListXCenter[j].Id;
                        int tp = UserGridListXCenter[j].Type;
                        // Rows with Type 0 or below keep their current ValueText.
                        if (tp > 0)
                        {
                            // An entry for Row 7 with Type Radio goes to row 7 only if that row's
                            // Type is Radio; a row with no matching entries gets an empty JSON
                            // list.
                            List<XCenterJson> jsonObjs = tempJsonObj.Where(j => j.Row == row && j.Type == tp).ToList();
                            if (jsonObjs != null)
                            {
                                string txt = JsonSerializer.Serialize<List<XCenterJson>>(jsonObjs);
                                UserGridListXCenter[j].ValueText = txt;
                            }
                        }
                    }
                    MyGridRowClicked(); //refresh current row
                }
            }
        }

        /// <summary>
        /// The list is reset to empty before the service call, so readers see an empty list rather
        /// than stale data while the load is pending.
        /// </summary>
        async System.Threading.Tasks.Task LoadXCenterData()
        {
            clsCommon.XCenters = new List<VisXCenter>();
            clsCommon.XCenters = await clsCommon.appService.LoadxCenterList();
        }
        async System.Threading.Tasks.Task LoadXCenterDetailsData()
        {
            clsCommon.XCenterDetails = new List<VisXCenterDetails>();
            clsCommon.XCenterDetails = await clsCommon.appService.LoadxCenterDetailsList();
        }
        /// <summary>
        /// Only number, code and name are visible; the two ValueText columns and the Type column
        /// have zero width, so they take no space.
        /// </summary>
        private void ReadVisGridData()
        {
            MyXCenterGridControl.DataFontSize = 16;
            MyXCenterGridControl.HeaderFontSize = 16;
            MyXCenterGridControl.HeaderBackgroundColor = Color.Olive;
            MyXCenterGridControl.ColStarWidth = 250;

            var columnDefinitions = new List<GridDataColumnDefinition>
            {
                new GridDataColumnDefinition {HeaderText = AppResources.Number, BindingPath = "Number", Width = new GridLength(70)},
                new GridDataColumnDefinition {HeaderText = AppResources.Code, BindingPath = "Code", Width = new GridLength(70)},
                new GridDataColumnDefinition {HeaderText = AppResources.Name, BindingPath = "Name", Width = new GridLength(1, GridUnitType.Star)},
                new GridDataColumnDefinition{ HeaderText = AppResources.Value,BindingPath="ValueText",Width = new GridLength(0) },
                new GridDataColumnDefinition{ HeaderText = AppResources.Type,BindingPath="Type",Width = new GridLength(0) },
                new GridDataColumnDefinition {HeaderText = AppResources.Value, BindingPath = "ValueText", Width = new GridLength(0)},
            };

            MyXCenterGridControl.Columns = columnDefinitions;
        }
        /// <summary>
        /// Fetches the JSON parameter list for GetMid and collects its Ids. Those Ids select which
        /// shared XCenters become grid rows; with no Ids, every XCenter is listed. Rows keep the
        /// order of XCenters and start Visible. The grid source is detached while loading, and if
        /// an exception is swallowed after that it stays detached.
        /// </summary>
        private async System.Threading.Tasks.Task ReadDataXCenter()
        {
            UserGridListXCenter = new ObservableCollection<VisXCenterData>();
            VisXCenterData listView = new VisXCenterData();

            string jsonText = ""; List<int> xlist = new List<int>();
            try
            {
                MyXCenterGridControl.ItemsSource = null;

                jsonText = await clsCommon.appService.GetMatXCenter(GetMid);//as json text
                //convert from string to class
                if (!string.IsNullOrEmpty(jsonText) && jsonText != "[]")
                {
                    List<XCenterJson> tempJsonObj = JsonSerializer.Deserialize<List<XCenterJson>>(jsonText);
                    foreach (var item in tempJsonObj)
                    {
                        xlist.Add(item.Id);
                    }
                }
                // Depends on the constructor's load having filled clsCommon.XCenters; while that
                // list is empty, no rows are added.
                if (clsCommon.XCenters.Count > 0)
                {
                    List<VisXCenter> FltLList = clsCommon.XCenters.ToList();
                    if (FltLList != null)
                    {
                        // If the service returns entries with Ids 4 and 9, only the XCenters with
                        // those Ids become rows.
                        if (xlist != null && xlist.Count > 0)
                        {
                            foreach (var viL in FltLList)
                            {
                                if (xlist.Contains(viL.Id))
                                {
                                    //main table
                                    listView = new VisXCenterData();
                                    listView.Id = viL.Id;
                                    listView.Number = viL.Number;

                                    listView.Code = viL.Code;
                                    listView.Name = clsModule.Sty_Ar ? viL.ANa : viL.ENa;
                                    listView.Type = viL.Type;
                                    listView.Visible = true;

                                    UserGridListXCenter.Add(listView);
                                }
                            }
                        }
                        else
                        {
                            foreach (var viL in FltLList)//translate x center
                            {
                                //main table
                                listView = new VisXCenterData();
                                listView.Id = viL.Id;
                                listView.Number = viL.Number;
                                listView.Code = viL.Code;
                                listView.Name = clsModule.Sty_Ar ? viL.ANa : viL.ENa;
                                listView.Type = viL.Type;
                                listView.Visible = true;

                                UserGridListXCenter.Add(listView);
                            }
                        }
                    }
                }
                MyXCenterGridControl.ItemsSource = UserGridListXCenter;
                // Rebuilds the panel for whatever row was selected before the reload, not one of
                // the new row objects.
                MyGridRowClicked(); //refresh current row
            }
            catch (Exception er)
            {
            }
        }

        /// <summary>
        /// Returns the merged JSON of all rows as last written by SaveXData.
        /// </summary>
        public string GetXCenterAllData()
        {
           return xCenterJSONData.Text;
        }
    }
}
