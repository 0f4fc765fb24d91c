/*
 * A Windows Forms harness that drives the matching library through five BackgroundWorkers: manual
 * product matching, client-wide matching, continuous queue polling, an emergency queue and a
 * recheck queue. Each worker picks a product and its sellers, opens a row with AutoMatchLogInsert,
 * runs MatchFinder for each seller (often in Parallel.ForEach), then closes the log and updates
 * last-match records. Progress counters live in fields that the parallel loops change through
 * Interlocked and that the ProgressChanged handlers read on the UI thread. The constructor builds
 * the database helper, metrics client and MatchFinder, Load checks the revision and sets the
 * process id, and Shown picks a mode from configuration. The poll, emergency and recheck workers
 * restart themselves from their completed handlers until the Exit checkbox is ticked.
 */
#region Namespace
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WeldeMex.AutoMatch;
using WeldeMex.AutoMatch.lib;
using WeldeMex.PSCommonLib.Log;
using WeldeMex.PSCommonLib.Lib;
using WeldeMex.PLCommonLib.Lib;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Text.RegularExpressions;
using WeldeMex.AutoMatch.types;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using WeldeMex.AutoMatch.Lib;
using SelveRia.Metrics.Client;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using WeldeMex.AutoMatch.Logging;
using Newtonsoft.Json;
using WeldeMex.AutoMatch.extensions;
using NLog; 
#endregion

namespace WeldeMex.AutoMatchTestHarness
{
  public class AutomatchTestHarness : Form
  {
    #region Declarations
    /// <summary>
    /// Compared in AutomatchTestHarness_Load with the minimum revision read from the database; the
    /// form exits if this value is lower.
    /// </summary>
    private const int currentRevision = 2;
    /// <summary>
    /// Created-by id passed to MatchFinder for ordinary runs, and returned by GetCreatedById when
    /// the seller id is 0.
    /// </summary>
    private const int automatchCreatedById = 5;
    /// <summary>
    /// Created-by id that GetCreatedById returns for any seller id other than 0.
    /// </summary>
    private const int amazonPartialCreatedById = 3001;
    /// <summary>
    /// Database name given to the metrics client options in the constructor.
    /// </summary>
    private const string InfluxDbName = "matching";


    /// <summary>
    /// Metrics client built in the constructor and handed to MatchFinder; the poll worker also
    /// writes a throttle measurement through it when the service returns an empty pair.
    /// </summary>
    private IMetricsClient _metrics;

    /// <summary>
    /// Data sink address chosen once, when the field is initialised, and used as the metrics server
    /// base address.
    /// </summary>
    private readonly string _telegrafUri = TelegrafHelper.GetRandomTelegrafDataSinkUri();
    /// <summary>
    /// Set only in the constructor from GetExternalIpAddress; passed with every log insert and
    /// last-match update so rows record which host did the work.
    /// </summary>
    private readonly string _externalIp = string.Empty;

    /// <summary>
    /// Static, so one MatchFinder created in the constructor is shared by every worker and helper
    /// method of the form.
    /// </summary>
    protected static MatchFinder MatchFinder;
    readonly MatchDBHelper _dbHelper;
    /// <summary>
    /// Key read from the myKey setting and sent to the queue service and the online check so the
    /// service can identify this instance.
    /// </summary>
    Guid _myKey;
    /// <summary>
    /// The seller and product counters below are written from worker threads, in parallel loops
    /// through Interlocked, and read by the ProgressChanged handlers to fill the stats labels.
    /// </summary>
    int _currentSellerCount;
    int _matchedCount;
    int _failedCount;
    int _totalSellersCount;
    int _productId;
    int _currentProductCount;
    int _totalProductCount;
    /// <summary>
    /// Running count of successful matches across all sellers of a client run; reset at the start
    /// of bwClientMatch_DoWork but not by ResetLabels.
    /// </summary>
    int _totalProductMatchCount;

    string _version;
    /// <summary>
    /// Static process identifier built in Load from the machine name and the processID setting,
    /// with a suffix for client instances.
    /// </summary>
    static string _processId;
    /// <summary>
    /// Number of queue items handled in the current emergency or recheck pass; reset at the start
    /// of each pass.
    /// </summary>
    int _currentProductMatchCount;
    /// <summary>
    /// Counts whole-product poll items (seller id 0 or less); it is never reset, so it totals the
    /// whole session.
    /// </summary>
    int _totalProcessedProductCount;
    /// <summary>
    /// Consecutive blank answers from the online check; CheckInstanceOnline resets it to 0 on each
    /// call and stops at 3.
    /// </summary>
    int _internetAccessFailureCount;
    /// <summary>
    /// From the isClientInstance setting; selects which queue method the poll worker calls and adds
    /// a suffix to the process id.
    /// </summary>
    bool _isClientInstance;
    private string _webmasterEmailAddress;
    /// <summary>
    /// Number of poll iterations started; every 25th one, counting from the first, triggers
    /// CheckInstanceOnline.
    /// </summary>
    private int _messageCount;
    /// <summary>
    /// Becomes true the first time the poll worker finds the queue empty and is not set back in the
    /// code here.
    /// </summary>
    private bool _queueEmpty;
    /// <summary>
    /// Used as a concurrent set of seller ids (key and value are the same) that still await
    /// processing in the current run; the Unprocessed Sellers dialog lists its keys.
    /// </summary>
    private ConcurrentDictionary<int, int> _unprocessedSellers;
    /// <summary>
    /// Maps a seller id to the postal codes still to be processed for it in a regional run; an
    /// entry is removed once its list is empty.
    /// </summary>
    private ConcurrentDictionary<int, List<string>> _unprocessedSellerPostalCodes;
    /// <summary>
    /// Activity report for a client run; created at the start of bwClientMatch_DoWork and filled by
    /// the parallel loops and the audit save.
    /// </summary>
    private FAMReport _famReport;
    private System.ComponentModel.Container components;
    private System.Windows.Forms.WebBrowser _auditTxtBrowser;
    /// <summary>
    /// Each worker is wired in InitializeComponent to its DoWork, ProgressChanged and
    /// RunWorkerCompleted handlers, and all report progress and allow cancellation.
    /// </summary>
    private System.ComponentModel.BackgroundWorker _bwProductMatch;
    private System.Windows.Forms.ProgressBar _progressBar1;
    private System.ComponentModel.BackgroundWorker _bwClientMatch;
    private System.ComponentModel.BackgroundWorker _bwPollQueue; 
    #endregion

    #region Private Controls
    private System.Windows.Forms.GroupBox _groupBoxMatchStats;
    private System.Windows.Forms.Label _lblFailedCount;
    private System.Windows.Forms.Label _lblFailed;
    private System.Windows.Forms.Label _lblMatchedCount;
    private System.Windows.Forms.Label _lblMatched;
    private System.Windows.Forms.Label _lblTotalSellersCount;
    private System.Windows.Forms.Label _lblTotalSellers;
    private System.Windows.Forms.Label _lblElapsed;
    private System.Windows.Forms.Panel _pnlTotalStats;
    private System.Windows.Forms.Label _lblTotalMatchesCount;
    private System.Windows.Forms.Label _lblTotalMatches;
    private System.Windows.Forms.Label _lblTotalProductsCount;
    private System.Windows.Forms.Label _lblTotalProducts;
    private System.Windows.Forms.Label _lblProductIdMatchStatsCurrent;
    private System.Windows.Forms.Label _lblProductIdMatchStats;
    private System.Windows.Forms.Label _lblSellerIdMatchStats;
    private System.Windows.Forms.Button _btnExit;
    private System.Windows.Forms.CheckBox _cbExit;
    private System.Windows.Forms.Label _lblTotalTime;
    private System.Windows.Forms.TabControl _tcMatching;
    private System.Windows.Forms.TabPage _tpProductMatch;
    private System.Windows.Forms.Label _lblHint;
    private System.Windows.Forms.TextBox _tbHint;
    private System.Windows.Forms.TextBox _tbProductId;
    private System.Windows.Forms.TabPage _tpClientMatching;
    private System.Windows.Forms.TextBox _tbClientProductId;
    private System.Windows.Forms.TextBox _tbTreeId;
    private System.Windows.Forms.RadioButton _rbTag;
    private System.Windows.Forms.RadioButton _rbTreeId;
    private System.Windows.Forms.RadioButton _rbProductId;
    private System.Windows.Forms.RadioButton _rbAllClientProducts;
    private System.Windows.Forms.ComboBox _comboBoxClients;
    private System.Windows.Forms.Label _lblAffiliateId;
    private System.Windows.Forms.CheckBox _cbRecheckMatches;
    private System.Windows.Forms.CheckBox _cbBypassThreshold;
    private System.Windows.Forms.CheckBox _cbAudit;
    private System.Windows.Forms.Button _btnProcess;
    private System.Windows.Forms.TextBox _tbWait;
    private System.Windows.Forms.Label _lblWait;
    private System.Windows.Forms.LinkLabel _lnkLblSellerId;
    private System.Windows.Forms.ComboBox _comboBoxSellers;
    private System.Windows.Forms.RadioButton _rbSetOfProducts;
    private System.Windows.Forms.Panel _pnlSellers;
    private System.Windows.Forms.RadioButton _rbClientSellerId;
    private System.Windows.Forms.RadioButton _rbTagSellers;
    private System.Windows.Forms.RadioButton _rbWidgetConfigSellers;
    private System.Windows.Forms.RadioButton _rbClientSellers;
    private System.Windows.Forms.RadioButton _rbAllSellers;
    private System.Windows.Forms.Panel _pnlProducts;
    private System.Windows.Forms.ComboBox _comboBoxClientSellers;
    private System.Windows.Forms.ComboBox _comboBoxTags;
    private System.Windows.Forms.ComboBox _comboBoxWidgetsForTagSellers;
    private System.Windows.Forms.ComboBox _comboBoxWidgets;
    private System.Windows.Forms.ComboBox _comboBoxProductTags;
    private System.Windows.Forms.Label _lblQueueStatusMessage; 
    private System.Windows.Forms.Label _lblPostalCode;
    private System.Windows.Forms.Label _lblSellerIdMatchStatsCurrent;
    private System.Windows.Forms.Button _btnShowUnprocessed;
    private System.Windows.Forms.FlowLayoutPanel _flowLayoutPanel1;
    private System.Windows.Forms.FlowLayoutPanel _flowLayoutPanel2;
    private System.Windows.Forms.LinkLabel _lnkLblProductId;
    private System.Windows.Forms.FlowLayoutPanel _flowLayoutPanel3;
    private System.Windows.Forms.RadioButton _rbUseSaved;
    private System.Windows.Forms.RadioButton _rbUseSearch;
    private System.Windows.Forms.Panel _pnlRematch;
    private System.Windows.Forms.Label _lblPostalCodeValue;
    private System.Windows.Forms.TabPage _tpEmergencyMatching;
    private System.Windows.Forms.Label _lblTotalInQueueCount;
    private System.Windows.Forms.Label _lblTotalInQueue;
    private System.ComponentModel.BackgroundWorker _bwEmergencyMatch;
    private System.Windows.Forms.TabPage _tpAmazonRecheck;
    private System.Windows.Forms.Label _lblAmazonQueueCount;
    private System.Windows.Forms.Label _lblAmazonQueue;
    private System.ComponentModel.BackgroundWorker _bwAmazonRecheck;
    private System.Windows.Forms.Button _btnPollQueue;
    /// <summary>
    /// Set in the constructor after InitializeComponent, so calls use the null-conditional form in
    /// case construction failed before it was assigned.
    /// </summary>
    private readonly ILogger _logger; 
    #endregion
    /// <summary>
    /// Builds the controls, lays them out and wires every event handler and worker; the handlers
    /// named here must exist with matching signatures.
    /// </summary>
    private void InitializeComponent()
    {
      this._btnExit = new System.Windows.Forms.Button();
      this._cbExit = new System.Windows.Forms.CheckBox();
      this._btnPollQueue = new System.Windows.Forms.Button();
      this._auditTxtBrowser = new System.Windows.Forms.WebBrowser();
      this._bwProductMatch = new System.ComponentModel.BackgroundWorker();
      this._progressBar1 = new System.Windows.Forms.ProgressBar();
      this._bwClientMatch = new System.ComponentModel.BackgroundWorker();
      this._bwPollQueue = new System.ComponentModel.BackgroundWorker();
      this._groupBoxMatchStats = new System.Windows.Forms.GroupBox();
      this._lblPostalCodeValue = new System.Windows.Forms.Label();
      this._lblQueueStatusMessage = new System.Windows.Forms.Label();
      this._lblPostalCode = new System.Windows.Forms.Label();
      this._lblSellerIdMatchStatsCurrent = new System.Windows.Forms.Label();
      this._lblSellerIdMatchStats = new System.Windows.Forms.Label();
      this._lblProductIdMatchStatsCurrent = new System.Windows.Forms.Label();
      this._lblProductIdMatchStats = new System.Windows.Forms.Label();
      this._pnlTotalStats = new System.Windows.Forms.Panel();
      this._lblTotalMatchesCount = new System.Windows.Forms.Label();
      this._lblTotalMatches = new System.Windows.Forms.Label();
      this._lblTotalProductsCount = new System.Windows.Forms.Label();
      this._lblTotalProducts = new System.Windows.Forms.Label();
      this._lblFailedCount = new System.Windows.Forms.Label();
      this._lblFailed = new System.Windows.Forms.Label();
      this._lblMatchedCount = new System.Windows.Forms.Label();
      this._lblMatched = new System.Windows.Forms.Label();
      this._lblTotalSellersCount = new System.Windows.Forms.Label();
      this._lblTotalSellers = new System.Windows.Forms.Label();
      this._lblElapsed = new System.Windows.Forms.Label();
      this._lblTotalTime = new System.Windows.Forms.Label();
      this._tcMatching = new System.Windows.Forms.TabControl();
      this._tpProductMatch = new System.Windows.Forms.TabPage();
      this._flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      this._lnkLblProductId = new System.Windows.Forms.LinkLabel();
      this._tbProductId = new System.Windows.Forms.TextBox();
      this._lnkLblSellerId = new System.Windows.Forms.LinkLabel();
      this._comboBoxSellers = new System.Windows.Forms.ComboBox();
      this._lblHint = new System.Windows.Forms.Label();
      this._tbHint = new System.Windows.Forms.TextBox();
      this._tpClientMatching = new System.Windows.Forms.TabPage();
      this._comboBoxClients = new System.Windows.Forms.ComboBox();
      this._lblAffiliateId = new System.Windows.Forms.Label();
      this._pnlSellers = new System.Windows.Forms.Panel();
      this._comboBoxClientSellers = new System.Windows.Forms.ComboBox();
      this._comboBoxTags = new System.Windows.Forms.ComboBox();
      this._comboBoxWidgetsForTagSellers = new System.Windows.Forms.ComboBox();
      this._comboBoxWidgets = new System.Windows.Forms.ComboBox();
      this._rbClientSellerId = new System.Windows.Forms.RadioButton();
      this._rbTagSellers = new System.Windows.Forms.RadioButton();
      this._rbWidgetConfigSellers = new System.Windows.Forms.RadioButton();
      this._rbClientSellers = new System.Windows.Forms.RadioButton();
      this._rbAllSellers = new System.Windows.Forms.RadioButton();
      this._pnlProducts = new System.Windows.Forms.Panel();
      this._rbSetOfProducts = new System.Windows.Forms.RadioButton();
      this._comboBoxProductTags = new System.Windows.Forms.ComboBox();
      this._tbClientProductId = new System.Windows.Forms.TextBox();
      this._rbTreeId = new System.Windows.Forms.RadioButton();
      this._tbTreeId = new System.Windows.Forms.TextBox();
      this._rbAllClientProducts = new System.Windows.Forms.RadioButton();
      this._rbTag = new System.Windows.Forms.RadioButton();
      this._rbProductId = new System.Windows.Forms.RadioButton();
      this._tpEmergencyMatching = new System.Windows.Forms.TabPage();
      this._lblTotalInQueueCount = new System.Windows.Forms.Label();
      this._lblTotalInQueue = new System.Windows.Forms.Label();
      this._tpAmazonRecheck = new System.Windows.Forms.TabPage();
      this._lblAmazonQueueCount = new System.Windows.Forms.Label();
      this._lblAmazonQueue = new System.Windows.Forms.Label();
      this._cbRecheckMatches = new System.Windows.Forms.CheckBox();
      this._cbBypassThreshold = new System.Windows.Forms.CheckBox();
      this._cbAudit = new System.Windows.Forms.CheckBox();
      this._btnProcess = new System.Windows.Forms.Button();
      this._tbWait = new System.Windows.Forms.TextBox();
      this._lblWait = new System.Windows.Forms.Label();
      this._btnShowUnprocessed = new System.Windows.Forms.Button();
      this._flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
      this._flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
      this._rbUseSaved = new System.Windows.Forms.RadioButton();
      this._rbUseSearch = new System.Windows.Forms.RadioButton();
      this._pnlRematch = new System.Windows.Forms.Panel();
      this._bwEmergencyMatch = new System.ComponentModel.BackgroundWorker();
      this._bwAmazonRecheck = new System.ComponentModel.BackgroundWorker();
      this._groupBoxMatchStats.SuspendLayout();
      this._pnlTotalStats.SuspendLayout();
      this._tcMatching.SuspendLayout();
      this._tpProductMatch.SuspendLayout();
      this._flowLayoutPanel1.SuspendLayout();
      this._tpClientMatching.SuspendLayout();
      this._pnlSellers.SuspendLayout();
      this._pnlProducts.SuspendLayout();
      this._tpEmergencyMatching.SuspendLayout();
      this._tpAmazonRecheck.SuspendLayout();
      this._flowLayoutPanel2.SuspendLayout();
      this._flowLayoutPanel3.SuspendLayout();
      this._pnlRematch.SuspendLayout();
      this.SuspendLayout();
      // 
      // btnExit
      // 
      this._btnExit.Location = new System.Drawing.Point(478, 3);
      this._btnExit.Name = "_btnExit";
      this._btnExit.Size = new System.Drawing.Size(100, 23);
      this._btnExit.TabIndex = 26;
      this._btnExit.Text = "Exit";
      this._btnExit.Click += new System.EventHandler(this._btnExit_Click);
      // 
      // cbExit
      // 
      this._cbExit.Location = new System.Drawing.Point(584, 3);
      this._cbExit.Name = "_cbExit";
      this._cbExit.Padding = new System.Windows.Forms.Padding(250, 0, 0, 0);
      this._cbExit.Size = new System.Drawing.Size(303, 22);
      this._cbExit.TabIndex = 13;
      this._cbExit.TabStop = false;
      this._cbExit.Text = "Exit";
      // 
      // btnPollQueue
      // 
      this._btnPollQueue.Location = new System.Drawing.Point(354, 3);
      this._btnPollQueue.Name = "_btnPollQueue";
      this._btnPollQueue.Size = new System.Drawing.Size(118, 22);
      this._btnPollQueue.TabIndex = 32;
      this._btnPollQueue.TabStop = false;
      this._btnPollQueue.Text = "Poll Queue";
      this._btnPollQueue.Click += new System.EventHandler(btnPollQueue_Click);
      // 
      // _auditTxtBrowser
      // 
      this._auditTxtBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this._auditTxtBrowser.Location = new System.Drawing.Point(11, 421);
      this._auditTxtBrowser.MinimumSize = new System.Drawing.Size(20, 20);
      this._auditTxtBrowser.Name = "_auditTxtBrowser";
      this._auditTxtBrowser.ScriptErrorsSuppressed = true;
      this._auditTxtBrowser.Size = new System.Drawing.Size(920, 400);
      this._auditTxtBrowser.TabIndex = 52;
      this._auditTxtBrowser.TabStop = false;
      // 
      // _bwProductMatch
      // 
      this._bwProductMatch.WorkerReportsProgress = true;
      this._bwProductMatch.WorkerSupportsCancellation = true;
      this._bwProductMatch.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwProductMatch_DoWork);
      this._bwProductMatch.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bwProductMatch_ReportProgress);
      this._bwProductMatch.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwProductMatch_RunWorkCompleted);
      // 
      // _progressBar1
      // 
      this._progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this._progressBar1.Location = new System.Drawing.Point(11, 396);
      this._progressBar1.Name = "_progressBar1";
      this._progressBar1.Size = new System.Drawing.Size(917, 19);
      this._progressBar1.TabIndex = 53;
      // 
      // _bwClientMatch
      // 
      this._bwClientMatch.WorkerReportsProgress = true;
      this._bwClientMatch.WorkerSupportsCancellation = true;
      this._bwClientMatch.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwClientMatch_DoWork);
      this._bwClientMatch.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bwClientMatch_ReportProgress);
      this._bwClientMatch.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwClientMatch_RunWorkCompleted);
      // 
      // _bwPollQueue
      // 
      this._bwPollQueue.WorkerReportsProgress = true;
      this._bwPollQueue.WorkerSupportsCancellation = true;
      this._bwPollQueue.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwPollQueue_DoWork);
      this._bwPollQueue.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bwPollQueue_ReportProgress);
      this._bwPollQueue.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwPollQueue_RunWorkCompleted);
      // 
      // groupBoxMatchStats
      // 
      this._groupBoxMatchStats.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._groupBoxMatchStats.Controls.Add(this._lblPostalCodeValue);
      this._groupBoxMatchStats.Controls.Add(this._lblQueueStatusMessage);      
      this._groupBoxMatchStats.Controls.Add(this._lblPostalCode);
      this._groupBoxMatchStats.Controls.Add(this._lblSellerIdMatchStatsCurrent);
      this._groupBoxMatchStats.Controls.Add(this._lblSellerIdMatchStats);
      this._groupBoxMatchStats.Controls.Add(this._lblProductIdMatchStatsCurrent);
      this._groupBoxMatchStats.Controls.Add(this._lblProductIdMatchStats);
      this._groupBoxMatchStats.Controls.Add(this._pnlTotalStats);      
      this._groupBoxMatchStats.Controls.Add(this._lblFailedCount);
      this._groupBoxMatchStats.Controls.Add(this._lblFailed);
      this._groupBoxMatchStats.Controls.Add(this._lblMatchedCount);
      this._groupBoxMatchStats.Controls.Add(this._lblMatched);
      this._groupBoxMatchStats.Controls.Add(this._lblTotalSellersCount);
      this._groupBoxMatchStats.Controls.Add(this._lblTotalSellers);
      this._groupBoxMatchStats.Location = new System.Drawing.Point(11, 294);
      this._groupBoxMatchStats.Name = "_groupBoxMatchStats";
      this._groupBoxMatchStats.Size = new System.Drawing.Size(917, 96);
      this._groupBoxMatchStats.TabIndex = 54;
      this._groupBoxMatchStats.TabStop = false;
      this._groupBoxMatchStats.Text = "Match Stats";
      // 
      // _lblPostalCodeValue
      // 
      this._lblPostalCodeValue.AutoSize = true;
      this._lblPostalCodeValue.Location = new System.Drawing.Point(708, 52);
      this._lblPostalCodeValue.Name = "_lblPostalCodeValue";
      this._lblPostalCodeValue.Size = new System.Drawing.Size(0, 13);
      this._lblPostalCodeValue.TabIndex = 13;
      // 
      // _lblQueueStatusMessage
      // 
      this._lblQueueStatusMessage.Location = new System.Drawing.Point(538, 63);
      this._lblQueueStatusMessage.Name = "_lblQueueStatusMessage";
      this._lblQueueStatusMessage.Size = new System.Drawing.Size(0, 13);
      this._lblQueueStatusMessage.TabIndex = 12;
      // 
      // _lblPostalCode
      // 
      this._lblPostalCode.Location = new System.Drawing.Point(626, 52);
      this._lblPostalCode.Name = "_lblPostalCode";
      this._lblPostalCode.Size = new System.Drawing.Size(75, 13);
      this._lblPostalCode.TabIndex = 11;
      this._lblPostalCode.Text = "Postal Code:";
      // 
      // _lblSellerIdMatchStatsCurrent
      // 
      this._lblSellerIdMatchStatsCurrent.Location = new System.Drawing.Point(501, 52);
      this._lblSellerIdMatchStatsCurrent.Name = "_lblSellerIdMatchStatsCurrent";
      this._lblSellerIdMatchStatsCurrent.Size = new System.Drawing.Size(72, 13);
      this._lblSellerIdMatchStatsCurrent.TabIndex = 10;
      this._lblSellerIdMatchStatsCurrent.Text = "0";
      // 
      // _lblSellerIdMatchStats
      // 
      this._lblSellerIdMatchStats.Location = new System.Drawing.Point(407, 52);
      this._lblSellerIdMatchStats.Name = "_lblSellerIdMatchStats";
      this._lblSellerIdMatchStats.Size = new System.Drawing.Size(47, 13);
      this._lblSellerIdMatchStats.TabIndex = 9;
      this._lblSellerIdMatchStats.Text = "SellerID:";
      // 
      // _lblProductIdMatchStatsCurrent
      // 
      this._lblProductIdMatchStatsCurrent.Location = new System.Drawing.Point(295, 52);
      this._lblProductIdMatchStatsCurrent.Name = "_lblProductIdMatchStatsCurrent";
      this._lblProductIdMatchStatsCurrent.Size = new System.Drawing.Size(75, 13);
      this._lblProductIdMatchStatsCurrent.TabIndex = 8;
      this._lblProductIdMatchStatsCurrent.Text = "0";
      // 
      // _lblProductIdMatchStats
      // 
      this._lblProductIdMatchStats.Location = new System.Drawing.Point(216, 52);
      this._lblProductIdMatchStats.Name = "_lblProductIdMatchStats";
      this._lblProductIdMatchStats.Size = new System.Drawing.Size(58, 13);
      this._lblProductIdMatchStats.TabIndex = 7;
      this._lblProductIdMatchStats.Text = "ProductID:";
      // 
      // _pnlTotalStats
      // 
      this._pnlTotalStats.Controls.Add(this._lblTotalMatchesCount);
      this._pnlTotalStats.Controls.Add(this._lblTotalMatches);
      this._pnlTotalStats.Controls.Add(this._lblTotalProductsCount);
      this._pnlTotalStats.Controls.Add(this._lblTotalProducts);      
      this._pnlTotalStats.Location = new System.Drawing.Point(143, 10);
      this._pnlTotalStats.Name = "_pnlTotalStats";
      this._pnlTotalStats.Size = new System.Drawing.Size(680, 16);
      this._pnlTotalStats.TabIndex = 6;
      // 
      // _lblTotalMatchesCount
      // 
      this._lblTotalMatchesCount.Location = new System.Drawing.Point(445, 2);
      this._lblTotalMatchesCount.Name = "_lblTotalMatchesCount";
      this._lblTotalMatchesCount.Size = new System.Drawing.Size(74, 13);
      this._lblTotalMatchesCount.TabIndex = 3;
      this._lblTotalMatchesCount.Text = "0";
      // 
      // _lblTotalMatches
      // 
      this._lblTotalMatches.Location = new System.Drawing.Point(366, 2);
      this._lblTotalMatches.Name = "_lblTotalMatches";
      this._lblTotalMatches.Size = new System.Drawing.Size(78, 13);
      this._lblTotalMatches.TabIndex = 2;
      this._lblTotalMatches.Text = "Total Matches:";
      // 
      // _lblTotalProductsCount
      // 
      this._lblTotalProductsCount.Location = new System.Drawing.Point(225, 1);
      this._lblTotalProductsCount.Name = "_lblTotalProductsCount";
      this._lblTotalProductsCount.Size = new System.Drawing.Size(73, 13);
      this._lblTotalProductsCount.TabIndex = 1;
      this._lblTotalProductsCount.Text = "0";
      // 
      // _lblTotalProducts
      // 
      this._lblTotalProducts.Location = new System.Drawing.Point(146, 1);
      this._lblTotalProducts.Name = "_lblTotalProducts";
      this._lblTotalProducts.Size = new System.Drawing.Size(79, 13);
      this._lblTotalProducts.TabIndex = 0;
      this._lblTotalProducts.Text = "Total Products:";
      // 
      // lblFailedCount
      // 
      this._lblFailedCount.Location = new System.Drawing.Point(703, 29);
      this._lblFailedCount.Name = "_lblFailedCount";
      this._lblFailedCount.Size = new System.Drawing.Size(83, 13);
      this._lblFailedCount.TabIndex = 5;
      this._lblFailedCount.Text = "0";
      // 
      // lblFailed
      // 
      this._lblFailed.Location = new System.Drawing.Point(625, 29);
      this._lblFailed.Name = "_lblFailed";
      this._lblFailed.Size = new System.Drawing.Size(72, 13);
      this._lblFailed.TabIndex = 4;
      this._lblFailed.Text = "Failed Sellers:";
      // 
      // lblMatchedCount
      // 
      this._lblMatchedCount.Location = new System.Drawing.Point(501, 29);
      this._lblMatchedCount.Name = "_lblMatchedCount";
      this._lblMatchedCount.Size = new System.Drawing.Size(88, 13);
      this._lblMatchedCount.TabIndex = 3;
      this._lblMatchedCount.Text = "0";
      // 
      // lblMatched
      // 
      this._lblMatched.Location = new System.Drawing.Point(408, 29);
      this._lblMatched.Name = "_lblMatched";
      this._lblMatched.Size = new System.Drawing.Size(86, 13);
      this._lblMatched.TabIndex = 2;
      this._lblMatched.Text = "Matched Sellers:";
      // 
      // lblTotalSellersCount
      // 
      this._lblTotalSellersCount.Location = new System.Drawing.Point(295, 29);
      this._lblTotalSellersCount.Name = "_lblTotalSellersCount";
      this._lblTotalSellersCount.Size = new System.Drawing.Size(70, 13);
      this._lblTotalSellersCount.TabIndex = 1;
      this._lblTotalSellersCount.Text = "0";
      // 
      // lblTotalSellers
      // 
      this._lblTotalSellers.Location = new System.Drawing.Point(215, 29);
      this._lblTotalSellers.Name = "_lblTotalSellers";
      this._lblTotalSellers.Size = new System.Drawing.Size(68, 13);
      this._lblTotalSellers.TabIndex = 0;
      this._lblTotalSellers.Text = "Total Sellers:";
      // 
      // lblElapsed
      // 
      this._lblElapsed.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this._lblElapsed.Location = new System.Drawing.Point(180, 0);
      this._lblElapsed.Name = "_lblElapsed";
      this._lblElapsed.Size = new System.Drawing.Size(34, 25);
      this._lblElapsed.TabIndex = 56;
      this._lblElapsed.Text = "0";
      this._lblElapsed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // _lblTotalTime
      // 
      this._lblTotalTime.Location = new System.Drawing.Point(3, 0);
      this._lblTotalTime.Name = "_lblTotalTime";
      this._lblTotalTime.Size = new System.Drawing.Size(171, 25);
      this._lblTotalTime.TabIndex = 61;
      this._lblTotalTime.Text = "Product Match Total Time: ";
      this._lblTotalTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // _tcMatching
      // 
      this._tcMatching.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this._tcMatching.Controls.Add(this._tpProductMatch);
      this._tcMatching.Controls.Add(this._tpClientMatching);
      this._tcMatching.Controls.Add(this._tpEmergencyMatching);
      this._tcMatching.Controls.Add(this._tpAmazonRecheck);
      this._tcMatching.Location = new System.Drawing.Point(12, 12);
      this._tcMatching.Name = "_tcMatching";
      this._tcMatching.SelectedIndex = 0;
      this._tcMatching.Size = new System.Drawing.Size(920, 216);
      this._tcMatching.TabIndex = 62;
      this._tcMatching.Selected += new System.Windows.Forms.TabControlEventHandler(this.tcMatching_Selected);
      // 
      // _tpProductMatch
      // 
      this._tpProductMatch.BackColor = System.Drawing.Color.Transparent;
      this._tpProductMatch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this._tpProductMatch.Controls.Add(this._flowLayoutPanel1);
      this._tpProductMatch.Location = new System.Drawing.Point(4, 22);
      this._tpProductMatch.Name = "_tpProductMatch";
      this._tpProductMatch.Padding = new System.Windows.Forms.Padding(3);
      this._tpProductMatch.Size = new System.Drawing.Size(912, 190);
      this._tpProductMatch.TabIndex = 0;
      this._tpProductMatch.Text = "Product Matching";
      // 
      // _flowLayoutPanel1
      // 
      this._flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this._flowLayoutPanel1.Controls.Add(this._lnkLblProductId);
      this._flowLayoutPanel1.Controls.Add(this._tbProductId);
      this._flowLayoutPanel1.Controls.Add(this._lnkLblSellerId);
      this._flowLayoutPanel1.Controls.Add(this._comboBoxSellers);
      this._flowLayoutPanel1.Controls.Add(this._lblHint);
      this._flowLayoutPanel1.Controls.Add(this._tbHint);
      this._flowLayoutPanel1.Location = new System.Drawing.Point(93, 57);
      this._flowLayoutPanel1.Name = "_flowLayoutPanel1";
      this._flowLayoutPanel1.Size = new System.Drawing.Size(793, 44);
      this._flowLayoutPanel1.TabIndex = 50;
      this._flowLayoutPanel1.WrapContents = false;
      // 
      // lnkLblProductID
      // 
      this._lnkLblProductId.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._lnkLblProductId.Location = new System.Drawing.Point(3, 0);
      this._lnkLblProductId.Name = "_lnkLblProductId";
      this._lnkLblProductId.Size = new System.Drawing.Size(77, 23);
      this._lnkLblProductId.TabIndex = 48;
      this._lnkLblProductId.TabStop = true;
      this._lnkLblProductId.Text = "ProductID:";
      this._lnkLblProductId.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLblProductID_LinkClicked);
      // 
      // tbProductId
      // 
      this._tbProductId.Location = new System.Drawing.Point(86, 3);
      this._tbProductId.Name = "_tbProductId";
      this._tbProductId.Size = new System.Drawing.Size(86, 20);
      this._tbProductId.TabIndex = 0;
      this._tbProductId.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.anyTextBox_KeyPress);
      // 
      // lnkLblSellerId
      // 
      this._lnkLblSellerId.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._lnkLblSellerId.Location = new System.Drawing.Point(178, 0);
      this._lnkLblSellerId.Name = "_lnkLblSellerId";
      this._lnkLblSellerId.Size = new System.Drawing.Size(54, 23);
      this._lnkLblSellerId.TabIndex = 49;
      this._lnkLblSellerId.TabStop = true;
      this._lnkLblSellerId.Text = "Seller:";
      this._lnkLblSellerId.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLblSellerID_LinkClicked);
      // 
      // comboBoxSellers
      // 
      this._comboBoxSellers.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
      this._comboBoxSellers.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
      this._comboBoxSellers.DisplayMember = "sellerName";
      this._comboBoxSellers.FormattingEnabled = true;
      this._comboBoxSellers.Location = new System.Drawing.Point(238, 3);
      this._comboBoxSellers.Name = "_comboBoxSellers";
      this._comboBoxSellers.Size = new System.Drawing.Size(196, 21);
      this._comboBoxSellers.TabIndex = 1;
      this._comboBoxSellers.ValueMember = "sellerID";
      // 
      // lblHint
      // 
      this._lblHint.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._lblHint.Location = new System.Drawing.Point(440, 0);
      this._lblHint.Name = "_lblHint";
      this._lblHint.Size = new System.Drawing.Size(77, 24);
      this._lblHint.TabIndex = 47;
      this._lblHint.Text = "URL Hint:";
      this._lblHint.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // tbHint
      // 
      this._tbHint.CausesValidation = false;
      this._tbHint.Location = new System.Drawing.Point(523, 3);
      this._tbHint.Name = "_tbHint";
      this._tbHint.Size = new System.Drawing.Size(180, 20);
      this._tbHint.TabIndex = 2;
      this._tbHint.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.anyTextBox_KeyPress);
      // 
      // _tpClientMatching
      // 
      this._tpClientMatching.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this._tpClientMatching.Controls.Add(this._comboBoxClients);
      this._tpClientMatching.Controls.Add(this._lblAffiliateId);
      this._tpClientMatching.Controls.Add(this._pnlSellers);
      this._tpClientMatching.Controls.Add(this._pnlProducts);
      this._tpClientMatching.Location = new System.Drawing.Point(4, 22);
      this._tpClientMatching.Name = "_tpClientMatching";
      this._tpClientMatching.Padding = new System.Windows.Forms.Padding(3);
      this._tpClientMatching.Size = new System.Drawing.Size(912, 190);
      this._tpClientMatching.TabIndex = 1;
      this._tpClientMatching.Text = "Client Matching";
      this._tpClientMatching.UseVisualStyleBackColor = true;
      // 
      // comboBoxClients
      // 
      this._comboBoxClients.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
      this._comboBoxClients.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
      this._comboBoxClients.DisplayMember = "customerName";
      this._comboBoxClients.FormattingEnabled = true;
      this._comboBoxClients.Location = new System.Drawing.Point(392, 17);
      this._comboBoxClients.Name = "_comboBoxClients";
      this._comboBoxClients.Size = new System.Drawing.Size(153, 21);
      this._comboBoxClients.TabIndex = 8;
      this._comboBoxClients.ValueMember = "userAffiliateID";
      this._comboBoxClients.SelectedIndexChanged += new System.EventHandler(this.comboBoxClients_SelectedIndexChanged);
      // 
      // lblAffiliateId
      // 
      this._lblAffiliateId.Location = new System.Drawing.Point(353, 20);
      this._lblAffiliateId.Name = "_lblAffiliateId";
      this._lblAffiliateId.Size = new System.Drawing.Size(33, 13);
      this._lblAffiliateId.TabIndex = 57;
      this._lblAffiliateId.Text = "Client";
      // 
      // _pnlSellers
      // 
      this._pnlSellers.BackColor = System.Drawing.Color.Transparent;
      this._pnlSellers.Controls.Add(this._comboBoxClientSellers);
      this._pnlSellers.Controls.Add(this._comboBoxTags);
      this._pnlSellers.Controls.Add(this._comboBoxWidgetsForTagSellers);
      this._pnlSellers.Controls.Add(this._comboBoxWidgets);
      this._pnlSellers.Controls.Add(this._rbClientSellerId);
      this._pnlSellers.Controls.Add(this._rbTagSellers);
      this._pnlSellers.Controls.Add(this._rbWidgetConfigSellers);
      this._pnlSellers.Controls.Add(this._rbClientSellers);
      this._pnlSellers.Controls.Add(this._rbAllSellers);
      this._pnlSellers.Location = new System.Drawing.Point(392, 56);
      this._pnlSellers.Name = "_pnlSellers";
      this._pnlSellers.Size = new System.Drawing.Size(608, 128);
      this._pnlSellers.TabIndex = 77;
      // 
      // comboBoxClientSellers
      // 
      this._comboBoxClientSellers.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
      this._comboBoxClientSellers.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
      this._comboBoxClientSellers.DisplayMember = "sellerName";
      this._comboBoxClientSellers.FormattingEnabled = true;
      this._comboBoxClientSellers.Location = new System.Drawing.Point(122, 94);
      this._comboBoxClientSellers.Name = "_comboBoxClientSellers";
      this._comboBoxClientSellers.Size = new System.Drawing.Size(189, 21);
      this._comboBoxClientSellers.TabIndex = 25;
      this._comboBoxClientSellers.ValueMember = "sellerID";
      this._comboBoxClientSellers.Visible = false;
      this._comboBoxClientSellers.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.anyTextBox_KeyPress);
      // 
      // comboBoxTags
      // 
      this._comboBoxTags.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
      this._comboBoxTags.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
      this._comboBoxTags.DisplayMember = "tag";
      this._comboBoxTags.FormattingEnabled = true;
      this._comboBoxTags.Location = new System.Drawing.Point(317, 71);
      this._comboBoxTags.Name = "_comboBoxTags";
      this._comboBoxTags.Size = new System.Drawing.Size(195, 21);
      this._comboBoxTags.TabIndex = 23;
      this._comboBoxTags.ValueMember = "userAffiliateWidgetConfigurationTagId";
      this._comboBoxTags.Visible = false;
      this._comboBoxTags.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.anyTextBox_KeyPress);
      // 
      // comboBoxWidgetsForTagSellers
      // 
      this._comboBoxWidgetsForTagSellers.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
      this._comboBoxWidgetsForTagSellers.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
      this._comboBoxWidgetsForTagSellers.DisplayMember = "configurationName";
      this._comboBoxWidgetsForTagSellers.FormattingEnabled = true;
      this._comboBoxWidgetsForTagSellers.Location = new System.Drawing.Point(122, 72);
      this._comboBoxWidgetsForTagSellers.Name = "_comboBoxWidgetsForTagSellers";
      this._comboBoxWidgetsForTagSellers.Size = new System.Drawing.Size(189, 21);
      this._comboBoxWidgetsForTagSellers.TabIndex = 22;
      this._comboBoxWidgetsForTagSellers.ValueMember = "userAffiliateWidgetConfigurationId";
      this._comboBoxWidgetsForTagSellers.Visible = false;
      this._comboBoxWidgetsForTagSellers.SelectedIndexChanged += new System.EventHandler(this.comboBoxWidgetsForTagSellers_SelectedIndexChanged);
      this._comboBoxWidgetsForTagSellers.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.anyTextBox_KeyPress);
      // 
      // comboBoxWidgets
      // 
      this._comboBoxWidgets.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
      this._comboBoxWidgets.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
      this._comboBoxWidgets.DisplayMember = "configurationName";
      this._comboBoxWidgets.FormattingEnabled = true;
      this._comboBoxWidgets.Location = new System.Drawing.Point(122, 48);
      this._comboBoxWidgets.Name = "_comboBoxWidgets";
      this._comboBoxWidgets.Size = new System.Drawing.Size(390, 21);
      this._comboBoxWidgets.TabIndex = 20;
      this._comboBoxWidgets.ValueMember = "userAffiliateWidgetConfigurationId";
      this._comboBoxWidgets.Visible = false;
      this._comboBoxWidgets.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.anyTextBox_KeyPress);
      // 
      // rbClientSellerID
      // 
      this._rbClientSellerId.Location = new System.Drawing.Point(3, 95);
      this._rbClientSellerId.Name = "_rbClientSellerId";
      this._rbClientSellerId.Size = new System.Drawing.Size(51, 17);
      this._rbClientSellerId.TabIndex = 24;
      this._rbClientSellerId.Text = "Seller";
      this._rbClientSellerId.UseVisualStyleBackColor = true;
      this._rbClientSellerId.CheckedChanged += new System.EventHandler(this.rbClientSellerID_CheckedChanged);
      // 
      // rbTagSellers
      // 
      this._rbTagSellers.Location = new System.Drawing.Point(3, 72);
      this._rbTagSellers.Name = "_rbTagSellers";
      this._rbTagSellers.Size = new System.Drawing.Size(78, 17);
      this._rbTagSellers.TabIndex = 21;
      this._rbTagSellers.Text = "Tag Sellers";
      this._rbTagSellers.UseVisualStyleBackColor = true;
      this._rbTagSellers.CheckedChanged += new System.EventHandler(this.rbTagSellers_CheckedChanged);
      // 
      // rbWidgetConfigSellers
      // 
      this._rbWidgetConfigSellers.Location = new System.Drawing.Point(3, 48);
      this._rbWidgetConfigSellers.Name = "_rbWidgetConfigSellers";
      this._rbWidgetConfigSellers.Size = new System.Drawing.Size(125, 18);
      this._rbWidgetConfigSellers.TabIndex = 19;
      this._rbWidgetConfigSellers.Text = "Widget Configured";
      this._rbWidgetConfigSellers.UseVisualStyleBackColor = true;
      this._rbWidgetConfigSellers.CheckedChanged += new System.EventHandler(this.rbWidgetConfigSellers_CheckedChanged);
      // 
      // rbClientSellers
      // 
      this._rbClientSellers.Location = new System.Drawing.Point(3, 26);
      this._rbClientSellers.Name = "_rbClientSellers";
      this._rbClientSellers.Size = new System.Drawing.Size(125, 17);
      this._rbClientSellers.TabIndex = 18;
      this._rbClientSellers.Text = "All Client Sellers";
      this._rbClientSellers.UseVisualStyleBackColor = true;
      this._rbClientSellers.CheckedChanged += new System.EventHandler(this.rbClientSellers_CheckedChanged);
      // 
      // rbAllSellers
      // 
      this._rbAllSellers.Location = new System.Drawing.Point(3, 3);
      this._rbAllSellers.Name = "_rbAllSellers";
      this._rbAllSellers.Size = new System.Drawing.Size(106, 17);
      this._rbAllSellers.TabIndex = 17;
      this._rbAllSellers.TabStop = true;
      this._rbAllSellers.Text = "All Sellers";
      this._rbAllSellers.UseVisualStyleBackColor = true;
      this._rbAllSellers.CheckedChanged += new System.EventHandler(this.rbAllSellers_CheckedChanged);
      // 
      // _pnlProducts
      // 
      this._pnlProducts.BackColor = System.Drawing.Color.Transparent;
      this._pnlProducts.Controls.Add(this._rbSetOfProducts);
      this._pnlProducts.Controls.Add(this._comboBoxProductTags);
      this._pnlProducts.Controls.Add(this._tbClientProductId);
      this._pnlProducts.Controls.Add(this._rbTreeId);
      this._pnlProducts.Controls.Add(this._tbTreeId);
      this._pnlProducts.Controls.Add(this._rbAllClientProducts);
      this._pnlProducts.Controls.Add(this._rbTag);
      this._pnlProducts.Controls.Add(this._rbProductId);
      this._pnlProducts.Location = new System.Drawing.Point(3, 56);
      this._pnlProducts.Name = "_pnlProducts";
      this._pnlProducts.Size = new System.Drawing.Size(383, 128);
      this._pnlProducts.TabIndex = 79;
      // 
      // rbSetOfProducts
      // 
      this._rbSetOfProducts.BackColor = System.Drawing.Color.Transparent;
      this._rbSetOfProducts.Location = new System.Drawing.Point(2, 26);
      this._rbSetOfProducts.Name = "_rbSetOfProducts";
      this._rbSetOfProducts.Size = new System.Drawing.Size(118, 17);
      this._rbSetOfProducts.TabIndex = 10;
      this._rbSetOfProducts.Text = "Set of Products";
      this._rbSetOfProducts.UseVisualStyleBackColor = false;
      this._rbSetOfProducts.CheckedChanged += new System.EventHandler(this.rbSetOfProducts_CheckedChanged);
      // 
      // comboBoxProductTags
      // 
      this._comboBoxProductTags.DisplayMember = "tag";
      this._comboBoxProductTags.FormattingEnabled = true;
      this._comboBoxProductTags.Location = new System.Drawing.Point(82, 71);
      this._comboBoxProductTags.Name = "_comboBoxProductTags";
      this._comboBoxProductTags.Size = new System.Drawing.Size(289, 21);
      this._comboBoxProductTags.TabIndex = 14;
      this._comboBoxProductTags.ValueMember = "tag";
      this._comboBoxProductTags.Visible = false;
      this._comboBoxProductTags.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.anyTextBox_KeyPress);
      // 
      // tbClientProductId
      // 
      this._tbClientProductId.Location = new System.Drawing.Point(82, 94);
      this._tbClientProductId.Name = "_tbClientProductId";
      this._tbClientProductId.Size = new System.Drawing.Size(87, 20);
      this._tbClientProductId.TabIndex = 16;
      this._tbClientProductId.Visible = false;
      this._tbClientProductId.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.anyTextBox_KeyPress);
      // 
      // rbTreeId
      // 
      this._rbTreeId.BackColor = System.Drawing.Color.Transparent;
      this._rbTreeId.Location = new System.Drawing.Point(24, 51);
      this._rbTreeId.Name = "_rbTreeId";
      this._rbTreeId.Size = new System.Drawing.Size(58, 17);
      this._rbTreeId.TabIndex = 11;
      this._rbTreeId.Text = "TreeID";
      this._rbTreeId.UseVisualStyleBackColor = false;
      this._rbTreeId.CheckedChanged += new System.EventHandler(this.rbTreeID_CheckedChanged);
      // 
      // tbTreeId
      // 
      this._tbTreeId.Location = new System.Drawing.Point(82, 48);
      this._tbTreeId.Name = "_tbTreeId";
      this._tbTreeId.Size = new System.Drawing.Size(105, 20);
      this._tbTreeId.TabIndex = 12;
      this._tbTreeId.Visible = false;
      this._tbTreeId.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.anyTextBox_KeyPress);
      // 
      // rbAllClientProducts
      // 
      this._rbAllClientProducts.BackColor = System.Drawing.Color.Transparent;
      this._rbAllClientProducts.Location = new System.Drawing.Point(3, 3);
      this._rbAllClientProducts.Name = "_rbAllClientProducts";
      this._rbAllClientProducts.Size = new System.Drawing.Size(117, 17);
      this._rbAllClientProducts.TabIndex = 9;
      this._rbAllClientProducts.TabStop = true;
      this._rbAllClientProducts.Text = "All Client Products";
      this._rbAllClientProducts.UseVisualStyleBackColor = false;
      this._rbAllClientProducts.CheckedChanged += new System.EventHandler(this.rbAllClientProducts_CheckedChanged);
      // 
      // rbTag
      // 
      this._rbTag.BackColor = System.Drawing.Color.Transparent;
      this._rbTag.Location = new System.Drawing.Point(24, 71);
      this._rbTag.Name = "_rbTag";
      this._rbTag.Size = new System.Drawing.Size(44, 17);
      this._rbTag.TabIndex = 13;
      this._rbTag.Text = "Tag";
      this._rbTag.UseVisualStyleBackColor = false;
      this._rbTag.CheckedChanged += new System.EventHandler(this.rbTag_CheckedChanged);
      // 
      // rbProductID
      // 
      this._rbProductId.BackColor = System.Drawing.Color.Transparent;
      this._rbProductId.Location = new System.Drawing.Point(3, 100);
      this._rbProductId.Name = "_rbProductId";
      this._rbProductId.Size = new System.Drawing.Size(73, 17);
      this._rbProductId.TabIndex = 15;
      this._rbProductId.Text = "ProductID";
      this._rbProductId.UseVisualStyleBackColor = false;
      this._rbProductId.CheckedChanged += new System.EventHandler(this.rbProductID_CheckedChanged);
      // 
      // _tpEmergencyMatching
      // 
      this._tpEmergencyMatching.Controls.Add(this._lblTotalInQueueCount);
      this._tpEmergencyMatching.Controls.Add(this._lblTotalInQueue);
      this._tpEmergencyMatching.Location = new System.Drawing.Point(4, 22);
      this._tpEmergencyMatching.Name = "_tpEmergencyMatching";
      this._tpEmergencyMatching.Padding = new System.Windows.Forms.Padding(3);
      this._tpEmergencyMatching.Size = new System.Drawing.Size(912, 190);
      this._tpEmergencyMatching.TabIndex = 2;
      this._tpEmergencyMatching.Text = "Emergency Matching";
      this._tpEmergencyMatching.UseVisualStyleBackColor = true;
      // 
      // _lblTotalInQueueCount
      // 
      this._lblTotalInQueueCount.AutoSize = true;
      this._lblTotalInQueueCount.Location = new System.Drawing.Point(436, 89);
      this._lblTotalInQueueCount.Name = "_lblTotalInQueueCount";
      this._lblTotalInQueueCount.Size = new System.Drawing.Size(10, 13);
      this._lblTotalInQueueCount.TabIndex = 1;
      this._lblTotalInQueueCount.Text = "-";
      // 
      // _lblTotalInQueue
      // 
      this._lblTotalInQueue.AutoSize = true;
      this._lblTotalInQueue.Location = new System.Drawing.Point(342, 89);
      this._lblTotalInQueue.Name = "_lblTotalInQueue";
      this._lblTotalInQueue.Size = new System.Drawing.Size(80, 13);
      this._lblTotalInQueue.TabIndex = 0;
      this._lblTotalInQueue.Text = "Total in Queue:";
      // 
      // _tpAmazonRecheck
      // 
      this._tpAmazonRecheck.Controls.Add(this._lblAmazonQueueCount);
      this._tpAmazonRecheck.Controls.Add(this._lblAmazonQueue);
      this._tpAmazonRecheck.Location = new System.Drawing.Point(4, 22);
      this._tpAmazonRecheck.Name = "_tpAmazonRecheck";
      this._tpAmazonRecheck.Padding = new System.Windows.Forms.Padding(3);
      this._tpAmazonRecheck.Size = new System.Drawing.Size(912, 190);
      this._tpAmazonRecheck.TabIndex = 3;
      this._tpAmazonRecheck.Text = "Amazon Recheck";
      this._tpAmazonRecheck.UseVisualStyleBackColor = true;
      // 
      // _lblAmazonQueueCount
      // 
      this._lblAmazonQueueCount.AutoSize = true;
      this._lblAmazonQueueCount.Location = new System.Drawing.Point(498, 89);
      this._lblAmazonQueueCount.Name = "_lblAmazonQueueCount";
      this._lblAmazonQueueCount.Size = new System.Drawing.Size(10, 13);
      this._lblAmazonQueueCount.TabIndex = 3;
      this._lblAmazonQueueCount.Text = "-";
      // 
      // _lblAmazonQueue
      // 
      this._lblAmazonQueue.AutoSize = true;
      this._lblAmazonQueue.Location = new System.Drawing.Point(404, 89);
      this._lblAmazonQueue.Name = "_lblAmazonQueue";
      this._lblAmazonQueue.Size = new System.Drawing.Size(80, 13);
      this._lblAmazonQueue.TabIndex = 2;
      this._lblAmazonQueue.Text = "Total in Queue:";
      // 
      // cbRecheckMatches
      // 
      this._cbRecheckMatches.Location = new System.Drawing.Point(256, 3);
      this._cbRecheckMatches.Name = "_cbRecheckMatches";
      this._cbRecheckMatches.Size = new System.Drawing.Size(152, 23);
      this._cbRecheckMatches.TabIndex = 5;
      this._cbRecheckMatches.Text = "ReCheck Matches";
      this._cbRecheckMatches.UseVisualStyleBackColor = true;
      this._cbRecheckMatches.CheckedChanged += new System.EventHandler(this.cbRecheckMatches_CheckedChanged);
      // 
      // cbBypassThreshold
      // 
      this._cbBypassThreshold.Location = new System.Drawing.Point(107, 3);
      this._cbBypassThreshold.Name = "_cbBypassThreshold";
      this._cbBypassThreshold.Size = new System.Drawing.Size(143, 23);
      this._cbBypassThreshold.TabIndex = 4;
      this._cbBypassThreshold.Text = "Bypass Threshold";
      this._cbBypassThreshold.UseVisualStyleBackColor = true;      
      // 
      // cbAudit
      // 
      this._cbAudit.Location = new System.Drawing.Point(3, 3);
      this._cbAudit.Name = "_cbAudit";
      this._cbAudit.Size = new System.Drawing.Size(98, 23);
      this._cbAudit.TabIndex = 3;
      this._cbAudit.Text = "Audit";
      // 
      // btnProcess
      // 
      this._btnProcess.Location = new System.Drawing.Point(619, 3);
      this._btnProcess.Name = "_btnProcess";
      this._btnProcess.Size = new System.Drawing.Size(96, 23);
      this._btnProcess.TabIndex = 7;
      this._btnProcess.Text = "Process";
      this._btnProcess.Click += new System.EventHandler(this.btnProcess_Click);
      // 
      // tbWait
      // 
      this._tbWait.Location = new System.Drawing.Point(526, 3);
      this._tbWait.Name = "_tbWait";
      this._tbWait.Size = new System.Drawing.Size(87, 20);
      this._tbWait.TabIndex = 6;
      this._tbWait.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.anyTextBox_KeyPress);
      // 
      // lblWait
      // 
      this._lblWait.Location = new System.Drawing.Point(414, 0);
      this._lblWait.Name = "_lblWait";
      this._lblWait.Size = new System.Drawing.Size(106, 26);
      this._lblWait.TabIndex = 79;
      this._lblWait.Text = "Wait (per sec)";
      this._lblWait.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // _btnShowUnprocessed
      // 
      this._btnShowUnprocessed.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this._btnShowUnprocessed.Location = new System.Drawing.Point(220, 3);
      this._btnShowUnprocessed.Name = "_btnShowUnprocessed";
      this._btnShowUnprocessed.Size = new System.Drawing.Size(128, 23);
      this._btnShowUnprocessed.TabIndex = 80;
      this._btnShowUnprocessed.Text = "Unprocessed Sellers";
      this._btnShowUnprocessed.UseVisualStyleBackColor = true;
      this._btnShowUnprocessed.Click += new System.EventHandler(this.btnShowUnprocessed_Click);
      // 
      // _flowLayoutPanel2
      // 
      this._flowLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this._flowLayoutPanel2.Controls.Add(this._cbAudit);
      this._flowLayoutPanel2.Controls.Add(this._cbBypassThreshold);
      this._flowLayoutPanel2.Controls.Add(this._cbRecheckMatches);
      this._flowLayoutPanel2.Controls.Add(this._lblWait);
      this._flowLayoutPanel2.Controls.Add(this._tbWait);
      this._flowLayoutPanel2.Controls.Add(this._btnProcess);
      this._flowLayoutPanel2.Location = new System.Drawing.Point(110, 230);
      this._flowLayoutPanel2.Name = "_flowLayoutPanel2";
      this._flowLayoutPanel2.Size = new System.Drawing.Size(799, 29);
      this._flowLayoutPanel2.TabIndex = 81;
      this._flowLayoutPanel2.WrapContents = false;
      // 
      // _flowLayoutPanel3
      // 
      this._flowLayoutPanel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._flowLayoutPanel3.Controls.Add(this._lblTotalTime);
      this._flowLayoutPanel3.Controls.Add(this._lblElapsed);
      this._flowLayoutPanel3.Controls.Add(this._btnShowUnprocessed);
      this._flowLayoutPanel3.Controls.Add(this._btnPollQueue);
      this._flowLayoutPanel3.Controls.Add(this._btnExit);
      this._flowLayoutPanel3.Controls.Add(this._cbExit);
      this._flowLayoutPanel3.Location = new System.Drawing.Point(16, 827);
      this._flowLayoutPanel3.Name = "_flowLayoutPanel3";
      this._flowLayoutPanel3.Size = new System.Drawing.Size(887, 25);
      this._flowLayoutPanel3.TabIndex = 82;
      this._flowLayoutPanel3.WrapContents = false;
      // 
      // _rbUseSaved
      // 
      this._rbUseSaved.AutoSize = true;
      this._rbUseSaved.Location = new System.Drawing.Point(3, 0);
      this._rbUseSaved.Name = "_rbUseSaved";
      this._rbUseSaved.Size = new System.Drawing.Size(78, 17);
      this._rbUseSaved.TabIndex = 80;
      this._rbUseSaved.TabStop = true;
      this._rbUseSaved.Text = "Use Saved";
      this._rbUseSaved.UseVisualStyleBackColor = true;
      // 
      // _rbUseSearch
      // 
      this._rbUseSearch.AutoSize = true;
      this._rbUseSearch.Location = new System.Drawing.Point(107, 0);
      this._rbUseSearch.Name = "_rbUseSearch";
      this._rbUseSearch.Size = new System.Drawing.Size(81, 17);
      this._rbUseSearch.TabIndex = 83;
      this._rbUseSearch.Text = "Use Search";
      this._rbUseSearch.UseVisualStyleBackColor = true;
      // 
      // _pnlRematch
      // 
      this._pnlRematch.Controls.Add(this._rbUseSaved);
      this._pnlRematch.Controls.Add(this._rbUseSearch);
      this._pnlRematch.Location = new System.Drawing.Point(366, 265);
      this._pnlRematch.Name = "_pnlRematch";
      this._pnlRematch.Size = new System.Drawing.Size(200, 23);
      this._pnlRematch.TabIndex = 84;
      // 
      // _bwEmergencyMatch
      // 
      this._bwEmergencyMatch.WorkerReportsProgress = true;
      this._bwEmergencyMatch.WorkerSupportsCancellation = true;
      this._bwEmergencyMatch.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwEmergencyMatch_DoWork);
      this._bwEmergencyMatch.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bwEmergencyMatch_ProgressChanged);
      this._bwEmergencyMatch.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwEmergencyMatch_RunWorkerCompleted);
      // 
      // _bwAmazonRecheck
      // 
      this._bwAmazonRecheck.WorkerReportsProgress = true;
      this._bwAmazonRecheck.WorkerSupportsCancellation = true;
      this._bwAmazonRecheck.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwAmazonRecheck_DoWork);
      this._bwAmazonRecheck.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bwAmazonRecheck_ProgressChanged);
      this._bwAmazonRecheck.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwAmazonRecheck_RunWorkerCompleted);
      // 
      // AutomatchTestHarness
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(944, 864);
      this.Controls.Add(this._pnlRematch);
      this.Controls.Add(this._flowLayoutPanel3);
      this.Controls.Add(this._flowLayoutPanel2);
      this.Controls.Add(this._tcMatching);
      this.Controls.Add(this._groupBoxMatchStats);
      this.Controls.Add(this._progressBar1);
      this.Controls.Add(this._auditTxtBrowser);
      this.Name = "AutomatchTestHarness";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "AutoMatch Test Harness";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AutomatchTestHarness_FormClosing);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AutomatchTestHarness_FormClosed);
      this.Load += new System.EventHandler(this.AutomatchTestHarness_Load);
      this.Shown += new System.EventHandler(this.AutomatchTestHarness_Shown);
      this._groupBoxMatchStats.ResumeLayout(false);
      this._groupBoxMatchStats.PerformLayout();
      this._pnlTotalStats.ResumeLayout(false);
      this._tcMatching.ResumeLayout(false);
      this._tpProductMatch.ResumeLayout(false);
      this._flowLayoutPanel1.ResumeLayout(false);
      this._flowLayoutPanel1.PerformLayout();
      this._tpClientMatching.ResumeLayout(false);
      this._pnlSellers.ResumeLayout(false);
      this._pnlProducts.ResumeLayout(false);
      this._pnlProducts.PerformLayout();
      this._tpEmergencyMatching.ResumeLayout(false);
      this._tpEmergencyMatching.PerformLayout();
      this._tpAmazonRecheck.ResumeLayout(false);
      this._tpAmazonRecheck.PerformLayout();
      this._flowLayoutPanel2.ResumeLayout(false);
      this._flowLayoutPanel2.PerformLayout();
      this._flowLayoutPanel3.ResumeLayout(false);
      this._pnlRematch.ResumeLayout(false);
      this._pnlRematch.PerformLayout();
      this.ResumeLayout(false);
    }
    /// <summary>
    /// Disposes the designer container when disposing explicitly, then lets the base form release
    /// its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Windows Forms needs a single-threaded apartment for COM-based controls such as the
    /// WebBrowser used for audit output.
    /// </summary>
    [STAThread]
    static void Main()
    {
      try
      {
        Application.Run(new AutomatchTestHarness());
      }
      catch (Exception ex)
      {
        // Shows the full exception text before rethrowing, so the failure is visible even when no
        // console is attached.
        MessageBox.Show(string.Format("Error in Auto Match: {0}", ex));
        // Rethrowing keeps the original stack trace and still ends the process with the unhandled
        // error.
        throw;
      }
    }

    public AutomatchTestHarness()
    {
      try
      {
        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();
        // The logger is created after the controls, so an exception thrown in InitializeComponent
        // reaches the catch block with _logger still null.
        _logger = LogManager.GetCurrentClassLogger();

        // The Avalon connection string is shared by the database helper and MatchFinder; a missing
        // entry throws and is handled by the catch below.
        var connection = ConfigurationManager.ConnectionStrings["Avalon"].ConnectionString;
        _dbHelper = new MatchDBHelper(connection);
        // new Guid throws when the myKey setting is missing or malformed; the catch shows the
        // message, and the form stays up because the helper and MatchFinder already exist.
        _myKey = new Guid(ConfigurationManager.AppSettings["myKey"]);
        _version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        var metricsClientOptions = new MetricsClientOptions
        {
          ServerBaseAddress = new Uri(_telegrafUri),
          Database = InfluxDbName
        };
        _metrics = new TelegrafClient(metricsClientOptions);
        // MatchFinder gets the same connection and metrics client, so its measurements go to the
        // same sink as the poll throttle metric.
        MatchFinder = new MatchFinder(connection, _metrics);
        _internetAccessFailureCount = 0;
        // SafeCast.GetDBValue falls back to false when the setting is absent.
        _isClientInstance = SafeCast.GetDBValue(ConfigurationManager.AppSettings["isClientInstance"], false);
        _webmasterEmailAddress = ConfigurationManager.AppSettings["WebmasterEmailAddress"];
        _messageCount = 0;
        _queueEmpty = false;
        _unprocessedSellers = new ConcurrentDictionary<int, int>();
        _unprocessedSellerPostalCodes = new ConcurrentDictionary<int, List<string>>();
        // CheckedChanged does not fire for the initial state, so the rematch panel is synced by
        // hand here.
        _pnlRematch.Visible = _cbRecheckMatches.Checked;
        // Makes a blocking HTTP request during construction; a failure here is caught below, and
        // startup continues because the helper and MatchFinder are already set.
        _externalIp = GetExternalIpAddress();

      }
      catch (Exception ex)
      {
        _logger?.Error($"AutomatchTestHarness Constructor Exception: {ex.ToString()} ; Message : {ex.Message}");
        MessageBox.Show(ex.Message);
        // Only a failure that leaves the database helper or MatchFinder unset ends the process
        // with code -1; other errors leave the form usable.
        if (_dbHelper == null || MatchFinder == null)
        {
          Environment.Exit(-1);
        }
      }
      Show();
    }

    /// <summary>
    /// Runs before the form is first shown, so an outdated build exits before any worker can start.
    /// </summary>
    private void AutomatchTestHarness_Load(object sender, EventArgs e)
    {
      int revision = _dbHelper.GetMinimumAutomatchRevision();
      // Example: if the database minimum is 3 while currentRevision is 2, then 2 < 3 and the
      // process logs an error and exits with -1.
      if (currentRevision < revision)
      {
        MessageBox.Show("This version is too old and will now exit. Please get the latest version", "This version is too old.", MessageBoxButtons.OK, MessageBoxIcon.Error);
        LogController.LogFileLog("Automatch", "Automatch version is older than the value in AutomatchRevision table (MinimumRevision column). exiting...", MessageType.ERROR);
        Environment.Exit(-1);
      }
      LogController.LogFileLog("Automatch", "Automatch is starting...", MessageType.INFORMATION);
      // The process id has the form machine.processID, for instance HOST.7, and gets -CDAM
      // appended on client instances; it is sent with every log row.
      _processId = string.Format("{0}.{1}", Environment.MachineName, ConfigurationManager.AppSettings["processID"]);
      if (_isClientInstance)
      {
        _processId += "-CDAM";
      }
      Text += string.Format(" : {0}", _processId);

    }

    /// <summary>
    /// Picks the start-up mode from configuration in priority order: automatic queue polling, then
    /// the recheck queue, then the emergency queue, otherwise interactive mode.
    /// </summary>
    private void AutomatchTestHarness_Shown(object sender, EventArgs e)
    {
      int waitTime = SafeCast.GetDBValue(ConfigurationManager.AppSettings["AutoStartPollQueueDelaySeconds"], -1);
      bool isAmazonRecheck = SafeCast.GetDBValue(ConfigurationManager.AppSettings["ActivateAmazonRecheck"], false);
      bool isEmergencyQueue = SafeCast.GetDBValue(ConfigurationManager.AppSettings["ActivateEmergencyQueue"], false);
      // The default of -1 means polling does not start by itself; only the sign of the setting is
      // checked here.
      if (waitTime >= 0)
      {
        Text += " : Auto Start";
        ResetLabels();
        DisableAuditPanel();
        // Turning the button off keeps a second RunWorkerAsync from being called on the busy
        // worker, which BackgroundWorker would reject with InvalidOperationException.
        _btnPollQueue.Enabled = false;
        UseWaitCursor = true;
        MatchFinder.AuditMode = true;
        _bwPollQueue.RunWorkerAsync();
      }
      else if (isAmazonRecheck)
      {
        Text += " : Amazon Recheck";
        ResetLabels();
        DisableAuditPanel();
        _btnPollQueue.Enabled = false;
        UseWaitCursor = true;
        _tcMatching.SelectedTab = _tpAmazonRecheck;
        // The recheck queue runs with rechecking on and the search option selected instead of
        // saved URLs.
        _cbRecheckMatches.Checked = true;
        _rbUseSearch.Checked = true;
        _rbUseSaved.Checked = false;
        _bwAmazonRecheck.RunWorkerAsync();
      }
      else if (isEmergencyQueue)
      {
        Text += " : Emergency Queue";
        ResetLabels();
        DisableAuditPanel();
        _btnPollQueue.Enabled = false;
        UseWaitCursor = true;
        _tcMatching.SelectedTab = _tpEmergencyMatching;        
        // The emergency queue runs with rechecking on but uses saved URLs rather than search.
        _cbRecheckMatches.Checked = true;
        _rbUseSearch.Checked = false;
        _rbUseSaved.Checked = true;        
        _bwEmergencyMatch.RunWorkerAsync();
      }
      else
      {
        // The chained assignment ticks Audit, Bypass Threshold and ReCheck Matches together for
        // interactive use.
        _cbAudit.Checked = _cbBypassThreshold.Checked = _cbRecheckMatches.Checked = true;
        MatchFinder.AuditMode = true;
        // Fills the seller picker on the Product Matching tab with the eligible sellers from the
        // database.
        _comboBoxSellers.DataSource = _dbHelper.GetAllEligibleSellerList();
        _comboBoxSellers.SelectedValue = "-1";
      }
    }

    /// <summary>
    /// Starts the worker for whichever tab is selected, passing it the settings read from the
    /// controls; the button stays off until that worker's completed handler turns it back on.
    /// </summary>
    private void btnProcess_Click(object sender, EventArgs e)
    {
      _logger?.Info("Starting manual match process");
      ResetLabels();
      ClearAuditWindowAndMessages();
      _btnProcess.Enabled = false;
      UseWaitCursor = true;
      if (_tcMatching.SelectedTab != null && _tcMatching.SelectedTab == _tpProductMatch)
      {
        string value = "";
        // SelectedValue is null when the user typed text that matches no list item, so the typed
        // text is parsed instead.
        if (_comboBoxSellers.SelectedValue == null)
        {
          value = _comboBoxSellers.Text;
        }
        else
        {
          value = _comboBoxSellers.SelectedValue.ToString();
        }
        // Example: seller 42 selected and wait text " 3 " gives (42, "3"); a non-numeric entry
        // gives seller 0, which means no single seller was chosen.
        var item = new Tuple<int, string>(SafeCast.GetValue(value, 0), _tbWait.Text.Trim());
        _bwProductMatch.RunWorkerAsync(item);
      }
      else if (_tcMatching.SelectedTab == _tpEmergencyMatching)
      {
        _bwEmergencyMatch.RunWorkerAsync();
      }
      else if (_tcMatching.SelectedTab == _tpAmazonRecheck)
      {
        _bwAmazonRecheck.RunWorkerAsync();
      }
      else
      {
        // A client must be selected, because SelectedValue.ToString() is called on it directly.
        var clientConfigDetails = new ClientMatchConfigDetails
        {
          ClientID = _comboBoxClients.SelectedValue.ToString(),
          ProductMatchOptions = GetClientProductMatchOptions(),
          SellerMatchOptions = GetClientSellerMatchOptions()
        };
        // Only the fields that belong to the chosen seller and product options are filled; the
        // rest keep their defaults and are ignored by the matching code for other options.
        if (clientConfigDetails.SellerMatchOptions == ClientSellerMatchOptions.TagSellers)
        {
          clientConfigDetails.WidgetConfigID = _comboBoxWidgetsForTagSellers.SelectedValue.ToString();
        }
        if (clientConfigDetails.SellerMatchOptions == ClientSellerMatchOptions.WidgetConfigured)
        {
          clientConfigDetails.WidgetConfigID = _comboBoxWidgets.SelectedValue.ToString();
        }
        if (clientConfigDetails.SellerMatchOptions == ClientSellerMatchOptions.TagSellers)
        {
          clientConfigDetails.WidgetTagID = Convert.ToInt32(_comboBoxTags.SelectedValue);
        }
        if (clientConfigDetails.SellerMatchOptions == ClientSellerMatchOptions.SingleSeller)
        {
          clientConfigDetails.SellerID = Convert.ToInt32(_comboBoxClientSellers.SelectedValue);
        }
        if (clientConfigDetails.ProductMatchOptions == ClientProductMatchOptions.Tag)
        {
          clientConfigDetails.ProductTag = _comboBoxProductTags.SelectedValue.ToString();
        }
        if (clientConfigDetails.ProductMatchOptions == ClientProductMatchOptions.TreeID)
        {
          clientConfigDetails.TreeID = _tbTreeId.Text.Trim();
        }
        if (clientConfigDetails.ProductMatchOptions == ClientProductMatchOptions.ProductID)
        {
          clientConfigDetails.SingleProductID = _tbClientProductId.Text.Trim();
        }
                
        clientConfigDetails.IsAudit = _cbAudit.Checked;
        clientConfigDetails.IsBypassThreshold = _cbBypassThreshold.Checked;
        clientConfigDetails.IsRecheckMatches = _cbRecheckMatches.Checked;
        clientConfigDetails.IsUseSaved = _rbUseSaved.Checked;
        clientConfigDetails.IsUseSearch = _rbUseSearch.Checked;
        // The wait is passed as raw text; the client seller loop parses it and converts it to
        // milliseconds for each seller.
        clientConfigDetails.TimeBetweenCallInSeconds = _tbWait.Text.Trim();

        _bwClientMatch.RunWorkerAsync(clientConfigDetails);
      }
    }

    /// <summary>
    /// Starts one poll iteration; bwPollQueue_RunWorkCompleted keeps starting new ones until Exit
    /// is ticked, and the settings panel stays off for the rest of the session.
    /// </summary>
    private void btnPollQueue_Click(object sender, EventArgs e)
    {
      ResetLabels();
      DisableAuditPanel();
      _btnPollQueue.Enabled = false;
      UseWaitCursor = true;
      _bwPollQueue.RunWorkerAsync();

    }

    private void lnkLblProductID_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // int.TryParse leaves 0 when the text is not a number, so the editor opens for product 0 in
      // that case.
      if (!string.IsNullOrWhiteSpace(_tbProductId.Text.Trim()))
      {
        int productId = 0;
        int.TryParse(_tbProductId.Text.Trim(), out productId);
        ProductEdit productEdit = new ProductEdit(productId);
        productEdit.Show();
      }
    }

    private void lnkLblSellerID_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      if (!string.IsNullOrWhiteSpace(_comboBoxSellers.Text.Trim()))
      {
        // Opens the seller's admin page in the default browser through the shell, using the
        // selected seller id as the query value.
        System.Diagnostics.Process.Start(string.Format("https://admin.retail-portal.example/retailers/retaileradmin.aspx?sellerid={0}", _comboBoxSellers.SelectedValue));
      }
    }

    /// <summary>
    /// The client list is reloaded from the database every time the Client Matching tab is
    /// selected.
    /// </summary>
    private void tcMatching_Selected(object sender, TabControlEventArgs e)
    {
      if (e.TabPage == _tpClientMatching)
      {
        _comboBoxClients.DataSource = _dbHelper.GetClients();
      }
    }

    /// <summary>
    /// Hides the product tag, tree id and single product inputs and shows the seller scope options
    /// that work for all client products.
    /// </summary>
    private void rbAllClientProducts_CheckedChanged(object sender, EventArgs e)
    {
      if (_rbAllClientProducts.Checked)
      {
        _comboBoxProductTags.Visible = _tbTreeId.Visible = _tbClientProductId.Visible = false;
        _rbTagSellers.Visible = _rbWidgetConfigSellers.Visible = _rbClientSellerId.Visible = true;
      }
    }

    private void rbSetOfProducts_CheckedChanged(object sender, EventArgs e)
    {
      if (_rbSetOfProducts.Checked)
      {
        _tbClientProductId.Visible = false;
        _rbClientSellerId.Visible = _rbWidgetConfigSellers.Visible = _rbTagSellers.Visible = _rbTreeId.Visible = _rbTag.Visible = true;
      }
    }

    /// <summary>
    /// Only the single product id box is shown; bwClientMatch_DoWork reads it with Convert.ToInt32
    /// when this option is chosen.
    /// </summary>
    private void rbProductID_CheckedChanged(object sender, EventArgs e)
    {
      if (_rbProductId.Checked)
      {
        _comboBoxProductTags.Visible = _tbTreeId.Visible = false;
        _tbClientProductId.Visible = true;
      }
    }

    private void rbTreeID_CheckedChanged(object sender, EventArgs e)
    {
      if (_rbTreeId.Checked)
      {
        _comboBoxProductTags.Visible = _tbClientProductId.Visible = false;
      }
      _tbTreeId.Visible = true;
    }

    /// <summary>
    /// Loads the product tags for the selected client each time this option is picked; the client
    /// must be selected, or Convert.ToInt32 of a null value gives client 0.
    /// </summary>
    private void rbTag_CheckedChanged(object sender, EventArgs e)
    {
      if (_rbTag.Checked)
      {
        _tbTreeId.Visible = _tbClientProductId.Visible = false;
        _comboBoxProductTags.Visible = _rbWidgetConfigSellers.Visible = _rbTagSellers.Visible = true;
        DataTable dt = _dbHelper.GetProductTagsByClient(Convert.ToInt32(_comboBoxClients.SelectedValue));
        _comboBoxProductTags.DataSource = dt.DefaultView;
      }
    }

    private void rbAllSellers_CheckedChanged(object sender, EventArgs e)
    {
      if (_rbAllSellers.Checked)
      {
        _comboBoxTags.Visible = _comboBoxClientSellers.Visible = _comboBoxWidgetsForTagSellers.Visible = _comboBoxWidgets.Visible = false;
      }
    }

    private void rbClientSellers_CheckedChanged(object sender, EventArgs e)
    {
      if (_rbClientSellers.Checked)
      {
        _comboBoxTags.Visible = _comboBoxClientSellers.Visible = _comboBoxWidgetsForTagSellers.Visible = _comboBoxWidgets.Visible = false;
      }
    }

    /// <summary>
    /// The widget list loads once per client; comboBoxClients_SelectedIndexChanged clears it, which
    /// empties Items and makes this handler reload on the next check.
    /// </summary>
    private void rbWidgetConfigSellers_CheckedChanged(object sender, EventArgs e)
    {
      if (_rbWidgetConfigSellers.Checked)
      {
        _comboBoxTags.Visible = _comboBoxClientSellers.Visible = _comboBoxWidgetsForTagSellers.Visible = false;
        _comboBoxWidgets.Visible = true;
        if (_comboBoxWidgets.Items.Count == 0)
        {
          DataTable dt = _dbHelper.GetWidgetsByClient(Convert.ToInt32(_comboBoxClients.SelectedValue));
          _comboBoxWidgets.DataSource = dt.DefaultView;
        }
      }
    }

    private void rbTagSellers_CheckedChanged(object sender, EventArgs e)
    {
      if (_rbTagSellers.Checked)
      {
        _comboBoxWidgets.Visible = _comboBoxClientSellers.Visible = false;
        _comboBoxTags.Visible = _comboBoxWidgetsForTagSellers.Visible = true;
        // When the widget list is empty it is loaded, and the tag list is filled for the first
        // widget so the two pickers start out consistent.
        if (_comboBoxWidgetsForTagSellers.Items.Count == 0)
        {
          DataTable dtWidgets = _dbHelper.GetWidgetsByClient(Convert.ToInt32(_comboBoxClients.SelectedValue));
          _comboBoxWidgetsForTagSellers.DataSource = dtWidgets.DefaultView;
          if (dtWidgets.Rows.Count > 0)
          {
            DataTable dtWidgetTags = _dbHelper.GetWidgetTagsByClient(((DataRowView)_comboBoxWidgetsForTagSellers.Items[0])["userAffiliateWidgetConfigurationID"].ToString());
            _comboBoxTags.DataSource = dtWidgetTags.DefaultView;
          }
        }
      }
    }

    /// <summary>
    /// Reloads the tag list whenever a different widget is chosen; a null selection, as happens
    /// while the data source is cleared, is ignored.
    /// </summary>
    private void comboBoxWidgetsForTagSellers_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (_comboBoxWidgetsForTagSellers.SelectedValue == null)
      {
        return;
      }
      DataTable dt = _dbHelper.GetWidgetTagsByClient(_comboBoxWidgetsForTagSellers.SelectedValue.ToString());
      _comboBoxTags.DataSource = dt;
    }

    /// <summary>
    /// Shows only the single seller picker and loads the client's sellers once, until a client
    /// change clears the list.
    /// </summary>
    private void rbClientSellerID_CheckedChanged(object sender, EventArgs e)
    {
      if (_rbClientSellerId.Checked)
      {
        _comboBoxClientSellers.Visible = true;
        _comboBoxTags.Visible = _comboBoxWidgetsForTagSellers.Visible = _comboBoxWidgets.Visible = false;
        if (_comboBoxClientSellers.Items.Count == 0)
        {
          DataTable dt = _dbHelper.GetSellerListByClientID(Convert.ToInt32(_comboBoxClients.SelectedValue));
          _comboBoxClientSellers.DataSource = dt.DefaultView;
        }
      }
    }

    /// <summary>
    /// Setting DataSource to null in Windows Forms also clears DisplayMember, so each display
    /// member is saved and restored; emptying the lists also makes the option handlers reload them
    /// for the new client.
    /// </summary>
    private void comboBoxClients_SelectedIndexChanged(object sender, EventArgs e)
    {
      string displayMember = _comboBoxProductTags.DisplayMember;
      _comboBoxProductTags.DataSource = null;
      _comboBoxProductTags.DisplayMember = displayMember;

      displayMember = _comboBoxWidgets.DisplayMember;
      _comboBoxWidgets.DataSource = null;
      _comboBoxWidgets.DisplayMember = displayMember;

      displayMember = _comboBoxWidgetsForTagSellers.DisplayMember;
      _comboBoxWidgetsForTagSellers.DataSource = null;
      _comboBoxWidgetsForTagSellers.DisplayMember = displayMember;

      displayMember = _comboBoxTags.DisplayMember;
      _comboBoxTags.DataSource = null;
      _comboBoxTags.DisplayMember = displayMember;

      displayMember = _comboBoxClientSellers.DisplayMember;
      _comboBoxClientSellers.DataSource = null;
      _comboBoxClientSellers.DisplayMember = displayMember;      
    }

    private void anyTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
    {
      // Select all the text in the text box is the key CTRL A has been pressed.
      // The character code for the combination of CTRL plus the character is
      // the character value minus 64
      if (e.KeyChar == 1)
      {
        // Only TextBox and ComboBox controls are wired to this handler, so any sender that is not
        // a TextBox is treated as a ComboBox.
        if (sender.GetType() == typeof(TextBox))
        {
          ((TextBox)sender).SelectAll();
        }
        else
        {
          ((ComboBox)sender).SelectAll();
        }
        // Marking the key handled keeps the control from beeping or inserting the control
        // character.
        e.Handled = true;
      }
    }

    /// <summary>
    /// Application.Exit closes the open forms, which raises FormClosing, where the busy-worker
    /// check can still cancel the close.
    /// </summary>
    private void btnExit_Click(object sender, EventArgs e)
    {
      Application.Exit();
    }

    /// <summary>
    /// Shows, in a modal dialog, a snapshot of the seller ids that have not finished in the current
    /// run; it does not update while open.
    /// </summary>
    private void btnShowUnprocessed_Click(object sender, EventArgs e)
    {
      UnprocessedSellers unprocessedSellers = new UnprocessedSellers
      {
        UnprocessedSellersList = _unprocessedSellers.Keys.ToList(),
        StartPosition = FormStartPosition.CenterParent
      };
      unprocessedSellers.ShowDialog();
    }

    #region Backgroundworker Event Handlers

    /// <summary>
    /// The saved-versus-search choice only matters when rechecking, so its panel is shown only
    /// while ReCheck Matches is ticked.
    /// </summary>
    private void cbRecheckMatches_CheckedChanged(object sender, EventArgs e)
    {
      _pnlRematch.Visible = _cbRecheckMatches.Checked;
    }

    #region Product Match
    /// <summary>
    /// Runs on the UI thread for each ReportProgress call; every product-match report sends a
    /// (seller id, postal code) tuple as UserState.
    /// </summary>
    protected void bwProductMatch_ReportProgress(object sender, ProgressChangedEventArgs e)
    {
      // ProgressBar throws when Value exceeds its Maximum of 100, so larger percentages are
      // clamped.
      _progressBar1.Value = e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage;
      _lblTotalSellersCount.Text = string.Format("{0} / {1}", _currentSellerCount, _totalSellersCount);
      _lblMatchedCount.Text = _matchedCount.ToString();
      _lblFailedCount.Text = _failedCount.ToString();
      _lblProductIdMatchStatsCurrent.Text = _productId.ToString();      
      var values = (Tuple<string, string>)e.UserState;
      _lblSellerIdMatchStatsCurrent.Text = values.Item1;
      _lblPostalCodeValue.Text = values.Item2;
    }

    /// <summary>
    /// Matches one product, either against one chosen seller or against all of its sellers, and
    /// leaves the elapsed seconds, or a message with seconds, in e.Result.
    /// </summary>
    protected void bwProductMatch_DoWork(object sender, DoWorkEventArgs e)
    {
      _logger?.Info("Product match invoked");
      try
      {
        var values = (Tuple<int, string>)e.Argument;
        var sw = System.Diagnostics.Stopwatch.StartNew();

        string urlHint = _tbHint.Text.Trim();
        // int.Parse throws on an empty or non-numeric product id; the catch below logs it,
        // e.Result stays null, and the completed handler shows 0 seconds.
        _productId = int.Parse(_tbProductId.Text.Trim());
        var setSellerId = values.Item1;

        // A return value of -1 means the log row could not be created, so no matching is
        // attempted.
        int automatchLogId = _dbHelper.AutoMatchLogInsert(_productId, setSellerId, _processId, _version, _externalIp);

        if (automatchLogId == -1)
        {
          _logger?.Warn("ProductMatch DoWork Bw: there was a problem logging the automatch", new { metadata = new Dictionary<string, string> { { "pID", _productId.ToString() }, { "sellerID", setSellerId.ToString() }, { "automatchLogID", automatchLogId.ToString() } }, values = new { automatchLogId, _version, _productId, setSellerId, _processId, _externalIp, DateTime.Now } });
          e.Result = sw.Elapsed.TotalSeconds;
          return;
        }
        // Products with regional matches are handled in two passes, first ordinary sellers and
        // then per-postal-code sellers, using the client id returned by the check.
        if (MatchFinder.DoesProductHaveRegionalMatches(_productId, out int clientId))
        {
          var sellerResults = new AutomatchProcessLogger();
          ProcessMatchNonRegionalSellers(setSellerId, urlHint, clientId, GetCreatedById(setSellerId), _cbBypassThreshold.Checked, _cbRecheckMatches.Checked, _rbUseSaved.Checked, null, _bwProductMatch, sellerResults);
          if (sellerResults.IsSuccess)
          {
            _logger?.Info($"Match found for product {_productId} at seller {setSellerId}");
          }
          else
          {
            _logger?.Info($"Match not found for product {_productId} at seller {setSellerId}");
          }

          var regionalSellerResults = new AutomatchProcessLogger();
          ProcessMatchRegionalSellers(setSellerId, clientId, _cbBypassThreshold.Checked, _cbRecheckMatches.Checked, _rbUseSaved.Checked, _bwProductMatch, regionalSellerResults);
          if (regionalSellerResults.IsSuccess)
          {
            _logger?.Info($"Match found for product {_productId} at seller {setSellerId}");
          }
          else
          {
            _logger?.Info($"Match not found for product {_productId} at seller {setSellerId}");
          }
          // The log keeps the regional result code only when the ordinary pass failed and the
          // regional pass succeeded; otherwise it keeps the ordinary pass result.
          if (!sellerResults.IsSuccess && regionalSellerResults.IsSuccess)
          {
            _dbHelper.AutoMatchLogUpdate(automatchLogId, regionalSellerResults.GetResultCode(), _cbRecheckMatches.Checked, _matchedCount);
          }
          else
          {
            _dbHelper.AutoMatchLogUpdate(automatchLogId, sellerResults.GetResultCode(), _cbRecheckMatches.Checked, _matchedCount);
          }          
        }
        else
        {
          var logger = new AutomatchProcessLogger();
          // A blank or non-numeric wait leaves waitTimeBetweenRequest at 0, which is passed on
          // unchanged.
          int.TryParse(values.Item2, out int waitTimeBetweenRequest);
          ProcessMatchSellers(setSellerId, automatchCreatedById, urlHint, null, _bwProductMatch, logger, false, waitTimeBetweenRequest);
          if (logger.IsSuccess)
          {
            _logger?.Info($"Match found for product {_productId} at seller {setSellerId}");
          }
          else
          {
            _logger?.Info($"Match not found for product {_productId} at seller {setSellerId}");
          }
          _dbHelper.AutoMatchLogUpdate(automatchLogId, logger.GetResultCode(), _cbRecheckMatches.Checked, _matchedCount);
        }
        if (_cbAudit.Checked)
        {
          LogAuditMessage(false);
        }

        // A seller id of 0 or less means the whole product was matched, so its last-match record
        // is updated; a failed update ends the work with a message.
        if (setSellerId <= 0)
        {
          if (!_dbHelper.UpdateProductLastMatch(_productId))
          {
            e.Result = new Tuple<string, double>("Error updating product match status", sw.Elapsed.TotalSeconds);
            return;
          }
        }

        // When rechecking, the product's audit timestamp is updated as well, after any last-match
        // update above.
        if (_cbRecheckMatches.Checked)
        {
          _dbHelper.UpdateProductLastMatchAudit(_productId);
        }

        e.Result = sw.Elapsed.TotalSeconds;
      }
      catch (Exception ex)
      {
        _logger?.Error($"bwProductMatch_DoWork - exception encountered: {ex.Message}", new { ex.Message, ex.StackTrace });
      }
    }

    /// <summary>
    /// Accepts either a plain double of seconds or a (message, seconds) tuple from DoWork; a null
    /// result shows no message and 0 seconds.
    /// </summary>
    protected void bwProductMatch_RunWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      var res = e.Result as Tuple<string, double>;
      _lblQueueStatusMessage.Text = res?.Item1;
      var elapsedSeconds = res?.Item2 ?? (e.Result as double? ?? 0);
      FlashWindow.Flash(this);
      _btnProcess.Enabled = true;
      UseWaitCursor = false;
      _lblElapsed.Text = string.Format("{0} seconds", Math.Round(elapsedSeconds, 2));
    }

    #endregion

    #region Client Match

    /// <summary>
    /// Shows both seller-level and product-level totals, since a client run loops over products and
    /// each product fans out to sellers.
    /// </summary>
    protected void bwClientMatch_ReportProgress(object sender, ProgressChangedEventArgs e)
    {
      _lblProductIdMatchStatsCurrent.Text = _productId.ToString();
      var values = (Tuple<string, string>)e.UserState;
      _lblSellerIdMatchStatsCurrent.Text = values.Item1;
      _lblPostalCodeValue.Text = values.Item2;
      _progressBar1.Value = e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage;
      _lblTotalSellersCount.Text = string.Format("{0} / {1}", _currentSellerCount, _totalSellersCount);
      _lblMatchedCount.Text = _matchedCount.ToString();
      _lblFailedCount.Text = _failedCount.ToString();
      _lblTotalProductsCount.Text = string.Format("{0} / {1}", _currentProductCount, _totalProductCount);
      _lblTotalMatchesCount.Text = _totalProductMatchCount.ToString();
    }

    /// <summary>
    /// Matches the chosen set of client products against the chosen set of sellers; for product-set
    /// options it also records before and after coverage in a FAM report.
    /// </summary>
    protected void bwClientMatch_DoWork(object sender, DoWorkEventArgs e)
    {
      _logger?.Info("Client match invoked");
      try
      {
        bool isAllClientProducts = false;
        _famReport = new FAMReport
        {
          startTime = DateTime.Now.ConvertToPST()
        };
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var config = (ClientMatchConfigDetails)e.Argument;
        DataTable dt = null;
        // Reset here, not in ResetLabels, so the total shows matches for this client run only.
        _totalProductMatchCount = 0;
        if (config.ProductMatchOptions == ClientProductMatchOptions.AllClientProducts)
        {
          isAllClientProducts = true;
          dt = _dbHelper.GetClientProducts(config.ClientID);
        }
        else if (config.ProductMatchOptions == ClientProductMatchOptions.TreeID)
        {
          isAllClientProducts = true;
          dt = _dbHelper.GetClientProductTreeProducts(config.ClientID, _tbTreeId.Text.Trim());
        }
        else if (config.ProductMatchOptions == ClientProductMatchOptions.Tag)
        {
          isAllClientProducts = true;
          dt = _dbHelper.GetClientTagProducts(config.ClientID, config.ProductTag);
        }
        else
        {
          // For a single product id the id comes straight from the text box, and Convert.ToInt32
          // throws on blank text, which the outer catch logs.
          _productId = Convert.ToInt32(_tbClientProductId.Text.Trim());
        }
        DataView dataview = null;
        // A single product counts as 1; the set options take their count from the rows of the
        // returned table, or 0 if no table came back.
        if (config.ProductMatchOptions == ClientProductMatchOptions.ProductID)
        {
          _totalProductCount = 1;
        }
        else
        {
          dataview = dt?.DefaultView;
          _totalProductCount = dataview?.Count ?? 0;
        }            

        #region Assign values to famReport - neededd when saving the Activity log
        // The report fields are filled only for the all-products, tree and tag options, which are
        // the options that set isAllClientProducts.
        if (isAllClientProducts)
        {
          _famReport.sellerID = config.SellerID;
          if (int.TryParse(config.ClientID, out int clientID))
            _famReport.clientID = clientID;
          _famReport.allClientProducts = (config.ProductMatchOptions == ClientProductMatchOptions.AllClientProducts);
          _famReport.treeID = config.TreeID;
          _famReport.tag = config.ProductTag;
          _famReport.singleProductID = config.SingleProductID;
          _famReport.isAllSellers = (config.SellerMatchOptions == ClientSellerMatchOptions.AllSellers);
          _famReport.isAllClientSellers = (config.SellerMatchOptions == ClientSellerMatchOptions.AllClientSellers);
          _famReport.isWidgetConfigured = (config.SellerMatchOptions == ClientSellerMatchOptions.WidgetConfigured);
          _famReport.isTagSeller = (config.SellerMatchOptions == ClientSellerMatchOptions.TagSellers);
          _famReport.isSingleSeller = (config.SellerMatchOptions == ClientSellerMatchOptions.SingleSeller);
          _famReport.isAudit = config.IsAudit;
          _famReport.isBypassThreshold = config.IsBypassThreshold;
          _famReport.isRecheckMatches = config.IsRecheckMatches;
          // The saved and search flags are recorded only when rechecking; otherwise both are
          // stored as false.
          if (!_famReport.isRecheckMatches)
          {
            _famReport.isUseSaved = false;
            _famReport.isUseSearch = false;
          }
          else
          {
            _famReport.isUseSaved = config.IsUseSaved;
            _famReport.isUseSearch = config.IsUseSearch;
          }
          _famReport.timeBetweenCallInSeconds = config.TimeBetweenCallInSeconds;
          _famReport.currentProductCount = dt.Rows.Count;
          _famReport.numberOfMatchesBefore = GetNumberOfMatches(_famReport.sellerID, _famReport.clientID, config.ProductMatchOptions, _famReport.tag, _famReport.treeID);
          // Example: 40 existing matches across 160 products gives 40 / 160 * 100 = 25.000
          // percent, rounded to three places; an empty set stores 0.
          _famReport.percentCoverageBefore = _totalProductCount == 0 ? 0m : Math.Round((decimal)_famReport.numberOfMatchesBefore / (decimal)_totalProductCount * 100, 3);
        }
        #endregion

        // With nothing to match, the browser shows a hint and the work ends before any report is
        // saved.
        if (_totalProductCount == 0)
        {
          e.Result = sw.Elapsed.TotalSeconds;
          LogAuditMessage("No Products To Match On - Check your settings!");
          return;
        }
        for (int i = 0; i < _totalProductCount; i++)
        {
          _currentProductCount = i + 1;
          try
          {
            // For product sets each row's plp_ID column supplies the product; in single product
            // mode the id parsed above is reused.
            _productId = config.ProductMatchOptions == ClientProductMatchOptions.ProductID ? _productId : int.Parse(dataview[i]["plp_ID"].ToString());
            var results = new AutomatchProcessLogger();
            // Each product is checked on its own, so one set can mix regional and ordinary
            // products.
            bool hasRegionalMatches = MatchFinder.DoesProductHaveRegionalMatches(_productId, out int clientId);
            if (hasRegionalMatches)
            {
              ProcessClientMatchNonRegionalSellers(config, automatchCreatedById, results);
              ProcessClientMatchRegionalSellers(config, results);
            }
            else
            {
              ProcessClientMatchSellers(config, results);
            }
          }
          catch (Exception ex)
          {
            // An error on one product is logged and the loop moves on to the next product.
            _logger?.Error($"bwClientMatch_DoWork - exception encountered: {ex.Message}", new { ex.Message, ex.StackTrace });
            Console.WriteLine(ex.Message);
          }
        }

        // The audit is written before the report is saved, because LogAuditMessage(true) stores
        // the audit HTML and puts its content store id into the report.
        if (_cbAudit.Checked)
        {
          LogAuditMessage(true);
        }
        e.Result = sw.Elapsed.TotalSeconds;
        if (isAllClientProducts)
        {
          _famReport.endTime = DateTime.Now.ConvertToPST();
          if (dt != null)
          {
            _famReport.numberOfMatchesAfter = GetNumberOfMatches(_famReport.sellerID, _famReport.clientID, config.ProductMatchOptions, _famReport.tag, _famReport.treeID);
          }
          // Division is safe here because a product count of 0 returned earlier; for example 50
          // matches over 200 products gives 25.000.
          _famReport.percentCoverageAfter = Math.Round((decimal)_famReport.numberOfMatchesAfter / (decimal)_totalProductCount * 100, 3);
          _dbHelper.SaveFamReport(_famReport);
        }
      }
      catch (Exception ex)
      {
        _logger?.Error($"exception encountered: {ex.Message}", new { ex.Message, ex.StackTrace });
      }
    }

    /// <summary>
    /// Thin wrapper so the before and after counts in the client run use the same filter arguments.
    /// </summary>
    private int GetNumberOfMatches(int sellerID, int clientID, ClientProductMatchOptions productMatchOption, string tag = "", string productTreeID = "")
    {
      return _dbHelper.GetNumberOfMatches(sellerID, clientID, productMatchOption, tag, productTreeID);
    }

    protected void bwClientMatch_RunWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      var elapsedSeconds = e.Result as double? ?? 0;
      // Handles pending window messages, such as queued progress updates, before the window
      // flashes and the button is turned back on.
      Application.DoEvents();
      FlashWindow.Flash(this);
      _btnProcess.Enabled = true;
      UseWaitCursor = false;
      _lblElapsed.Text = string.Format("{0} seconds", Math.Round(elapsedSeconds, 2));
    }

    #endregion

    #region Poll Queue Match

    /// <summary>
    /// The poll worker passes a (message, seconds) tuple or a plain seller id value as UserState,
    /// and its ToString() result is shown in the seller label.
    /// </summary>
    protected void bwPollQueue_ReportProgress(object sender, ProgressChangedEventArgs e)
    {
      _progressBar1.Value = e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage;
      _lblTotalSellersCount.Text = string.Format("{0} / {1}", _currentSellerCount, _totalSellersCount);
      _lblMatchedCount.Text = _matchedCount.ToString();
      _lblFailedCount.Text = _failedCount.ToString();
      _lblProductIdMatchStatsCurrent.Text = _productId.ToString();      
      string productId = e.UserState.ToString();
      _lblSellerIdMatchStatsCurrent.Text = productId;
      _lblTotalProductsCount.Text = _totalProcessedProductCount.ToString();
    }
    /// <summary>
    /// Handles one queue item per run: it may check that the instance is online, fetches the next
    /// product-seller pair with retries, matches it, and updates the logs; the completed handler
    /// starts the next run.
    /// </summary>
    protected void bwPollQueue_DoWork(object sender, DoWorkEventArgs e)
    {
      _logger?.Info("Starting CAM iteration");
      try
      {
        WeldeMex.AutoMatch.PSService.ProductSellerPair productSellerPair = null;
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // _messageCount starts at 0, so the check runs on the 1st, 26th, 51st and later
        // iterations, before the counter is incremented.
        if (_messageCount % 25 == 0)
        {
          CheckInstanceOnline();
        }
        _messageCount++;
        int attempts = 0;
        // Up to five attempts: a null pair tries again at once, a service exception waits 5
        // seconds, and any non-null pair ends the loop.
        while (productSellerPair == null && attempts++ < 5)
        {
          try
          {
            _logger?.Info("Querying the WCF service for a {Product, Seller} pair to find matches for");
            using (var service = SelveRiaServiceFactory.Create(false))
            {
              // Client instances read the client queue and the others read the non-client queue,
              // both identified by _myKey; the service proxy is disposed after each call.
              productSellerPair = _isClientInstance ? service.GetNextClientAutoMatchPacket(_myKey) : service.GetNextNonClientAutoMatchPacket(_myKey);
            }
            var productId = productSellerPair?.ProductId ?? 0;
            var sellerId = productSellerPair?.SellerId ?? 0;
            _logger?.Info($"{{{productId},{sellerId}}} pair got from the WCF service");
            // A 0,0 pair is logged and sent to metrics as a throttle event so empty answers from
            // the service can be tracked.
            if (productId == 0 && sellerId == 0) 
            {
              _logger?.Warn("WCF service returned 0,0 for product and seller ids");
              _metrics.Write(MeasurementComposer.CreateProcessThrottleRequest($"pollQueue_data2_throttle_flow", productId: productId, sellerId: sellerId));
            }            
          }
          catch (Exception ex)
          {
            _logger?.Error($"Error querying the WCF service for a {{Prodcut, Seller}} pair: {ex.Message}", new { ex.Message, ex.StackTrace });
            Thread.Sleep(5000);            
          }
        }

        // Only a pair that has a product id is processed; otherwise the queue is treated as empty
        // and the worker sleeps.
        if (productSellerPair?.ProductId != null)
        {
          try
          {
            _productId = productSellerPair.ProductId.Value;
            var sellerId = productSellerPair.SellerId ?? 0;
            bool recheckMatches = false;
            _failedCount = _matchedCount = _currentSellerCount = 0;            
            #region Product Seller Match                
            try
            {
              // Whether to recheck existing matches is decided by the database for each product
              // rather than by the checkbox.
              recheckMatches = _dbHelper.IsProductMatchAuditOk(_productId);                
            }
            catch (Exception ex)
            {
              _logger?.Error($"Fatal error querying the database to determine if product match audit is allowed. ProductId: {_productId}. Error: {ex.Message}", new { ex.Message, ex.StackTrace });
              // A database failure here asks the application to exit, because later steps depend
              // on this answer.
              Application.Exit();
            }
            // The hint is the text between "hint:" and "^" in the product id string; without a
            // match Value is empty, and that empty hint also turns saved URL use off below.
            var urlHint = Regex.Match(_productId.ToString(CultureInfo.InvariantCulture), "hint:(?<result>http:.+?)\\^", RegexOptions.IgnoreCase).Groups["result"].Value;
            // A seller id of 0 or less means the whole product was queued, so it is marked as
            // picked up and counted toward the processed product total.
            if (sellerId <= 0)
            {
              _dbHelper.UpdateProductQueuedForAutomatch(_productId);
              ++_totalProcessedProductCount;
            }
            // The batch id from the service is stored with the log row and passed to every update
            // that follows, so all rows of one batch can be tied together.
            int automatchLogId = _dbHelper.AutoMatchLogInsert(_productId, sellerId, _processId, _version, _externalIp, productSellerPair.BatchId);
            if (automatchLogId == -1)
            {
              _logger?.Error("Error occured inserting invoking spAutomatchLogInsert. CAM iteration cannot continue.");
              e.Result = new Tuple<string, double>("Error logging match", sw.Elapsed.TotalSeconds);
              return;
            }
            if (MatchFinder.DoesProductHaveRegionalMatches(_productId, out int clientId))
            {
              var sellerResults = new AutomatchProcessLogger();
              sellerResults.SetBatchId(productSellerPair.BatchId.GetValueOrDefault());
              // Queue runs never bypass the threshold and use saved URLs only when a hint was
              // found.
              ProcessMatchNonRegionalSellers(sellerId, urlHint, clientId, GetCreatedById(sellerId), false, recheckMatches, !string.IsNullOrWhiteSpace(urlHint), productSellerPair.BatchId, _bwPollQueue, sellerResults);

              if (sellerResults.IsSuccess)
              {
                _logger?.Info($"Match found for product {_productId} at seller {sellerId}");
              }
              else
              {
                _logger?.Info($"Match not found for product {_productId} at seller {sellerId}");
              }

              var regionalSellerResults = new AutomatchProcessLogger();
              regionalSellerResults.SetBatchId(productSellerPair.BatchId.GetValueOrDefault());
              ProcessMatchRegionalSellers(sellerId, clientId, false, recheckMatches, !string.IsNullOrWhiteSpace(urlHint), _bwPollQueue, regionalSellerResults);

              if (regionalSellerResults.IsSuccess)
              {
                _logger?.Info($"Match found for product {_productId} at seller {sellerId}");
              }
              else
              {
                _logger?.Info($"Match not found for product {_productId} at seller {sellerId}");
              }
              if (!sellerResults.IsSuccess && regionalSellerResults.IsSuccess)
              {
                _dbHelper.AutoMatchLogUpdate(automatchLogId, regionalSellerResults.GetResultCode(), recheckMatches, _matchedCount, productSellerPair.BatchId);
              }
              else
              {
                _dbHelper.AutoMatchLogUpdate(automatchLogId, sellerResults.GetResultCode(), recheckMatches, _matchedCount, productSellerPair.BatchId);
              }
            }
            else
            {
              AutomatchProcessLogger resultsLogger = new AutomatchProcessLogger();
              resultsLogger.SetBatchId(productSellerPair.BatchId.GetValueOrDefault());
              // bypassSellerList is true here, unlike the manual product path, and the created-by
              // id depends on whether a single seller was queued.
              ProcessMatchSellers(sellerId, GetCreatedById(sellerId), urlHint, productSellerPair.BatchId, _bwPollQueue, resultsLogger, true);

              if (resultsLogger.IsSuccess)
              {
                _logger?.Info($"Match found for product {_productId} at seller {sellerId}");
              }
              else
              {
                _logger?.Info($"Match not found for product {_productId} at seller {sellerId}");
              }
              _dbHelper.AutoMatchLogUpdate(automatchLogId, resultsLogger.GetResultCode(), recheckMatches, _matchedCount, productSellerPair.BatchId);
            }

            // The result is set before the audit and last-match updates, which can still replace
            // it with an error message.
            e.Result = new Tuple<string, double>($"{_productId} complete", sw.Elapsed.TotalSeconds);

            if (recheckMatches)
            {
              _dbHelper.UpdateProductLastMatchAudit(_productId);
            }
            #endregion

            if (sellerId <= 0)
            {
              if (!_dbHelper.UpdateProductLastMatch(_productId))
              {
                _logger?.Error("Error occured inserting invoking spProductUpdateLastAutomatchAudit. CAM iteration cannot continue.");
                e.Result = new Tuple<string, double>("Error updating product match status", sw.Elapsed.TotalSeconds);
                return;
              }
            }
          }
          catch (Exception ex)
          {
            var productId = productSellerPair?.ProductId ?? 0;
            var sellerId = productSellerPair?.SellerId ?? 0;
            _logger?.Error($"Unspecified CAM error occured processing {{{productId},{sellerId}}}: {ex.Message}", new { ex.Message, ex.StackTrace });
            Console.WriteLine(ex.Message);
          }
        }
        else
        {
          // The flag only records that an empty queue was seen; the 5-second sleep limits how
          // often an empty queue is polled.
          if (!_queueEmpty)
          {
            _queueEmpty = true;
          }
          _logger?.Info("CAM queue is empty. Sleeping 5s and trying again...");
          Thread.Sleep(5000);
        }
        sw.Stop();
      }
      catch (Exception ex)
      {
        _logger?.Error($"Unspecified CAM error occured: {ex.Message}", new { ex.Message, ex.StackTrace });
      }
      _logger?.Info("Ending CAM iteration");
    }
    
    /// <summary>
    /// The cast succeeds for a null result, which is what the worker leaves when it throws before
    /// setting one, so only a non-null result updates the labels.
    /// </summary>
    protected void bwPollQueue_RunWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      var res = (Tuple<string, double>)e.Result;
      if (res != null)
      {
        _lblElapsed.Text = string.Format("{0} seconds", Math.Round(res.Item2, 2));
        _lblQueueStatusMessage.Text = res.Item1;
      }
      // This is what keeps the poll loop running; ticking Exit, by hand or from
      // CheckInstanceOnline after three failed checks, stops it after the current iteration.
      if (!_cbExit.Checked)
      {
        _bwPollQueue.RunWorkerAsync();
      }
    }
    #endregion

    /// <summary>
    /// Drains the emergency queue one product-seller pair at a time until the next packet is null,
    /// matching each pair against that one seller.
    /// </summary>
    private void bwEmergencyMatch_DoWork(object sender, DoWorkEventArgs e)
    {
      var sw = Stopwatch.StartNew();
      try
      {
        int productsToProcess = MatchFinder.GetEmergencyMatchQueueCount();
        _currentProductMatchCount = 0;
        // The first report sends the queue size and seller 0 so the Total in Queue label fills in
        // before any work.
        _bwEmergencyMatch.ReportProgress(0, new Tuple<int, int>(productsToProcess, 0));
        Tuple<int, int, int> queuedProduct;
        do
        {
          queuedProduct = MatchFinder.GetNextEmergencyMatchPacket();
          if (queuedProduct != null)
          {
            // Packet Item2 is the product id and Item3 the seller id; Item1 is not used here.
            _productId = queuedProduct.Item2;
            int sellerId = queuedProduct.Item3;
            int automatchLogId = _dbHelper.AutoMatchLogInsert(_productId, sellerId, _processId, _version, _externalIp);
            if (automatchLogId == -1)
            {
              e.Result = new Tuple<string, double>("Error logging match", sw.Elapsed.TotalSeconds);
              return;
            }
            // Starts at 0 and is filled through the ref argument of ProcessOneSeller; the
            // last-match update below stores whatever value it ends with.
            var contentStoreId = 0L;
            var sellerResults = new AutomatchProcessLogger();
            _dbHelper.InsertAutomatchProductSellerLastUpdated(_productId, sellerId, contentStoreId, _processId, _externalIp);
            // Fetches the seller row for this one seller with the bypass and recheck flags passed
            // as true, and an empty hint; no row means nothing to match.
            var dvSellerCheck = MatchFinder.GetSellerList(_productId, true, true, sellerId, string.Empty, sellerResults, false);
            if (dvSellerCheck != null && dvSellerCheck.Count > 0)
            {
              try
              {
                MatchFinder.ProcessOneSeller(dvSellerCheck[0], _cbRecheckMatches.Checked, _productId, automatchCreatedById, _rbUseSaved.Checked, sellerResults, ref contentStoreId);
                if (sellerResults.IsSuccess)
                {
                  _logger?.Info($"Match found for product {_productId} at seller {dvSellerCheck[0]}");
                  _matchedCount++;
                }
                else
                {
                  _logger?.Info($"Match not found for product {_productId} at seller {dvSellerCheck[0]}");
                  _failedCount++;
                }
                // Raising the total to at least the processed count keeps progress at or below 100
                // when items arrive after the count was taken; for example a count of 10 at the
                // 12th item becomes 12, giving 100 percent.
                productsToProcess = Math.Max(productsToProcess, ++_currentProductMatchCount);
                int progressPercentage = _currentProductMatchCount * 100 / productsToProcess;
                // The remaining figure includes the current item: with 10 to process after the 3rd
                // item it shows 10 - 3 + 1 = 8.
                _bwEmergencyMatch.ReportProgress(progressPercentage, new Tuple<int, int>(productsToProcess - _currentProductMatchCount + 1, sellerId));
              }
              catch (Exception ex)
              {
                Console.WriteLine(ex.Message);
                _logger?.Error($"bwEmergencyMatch_DoWork - exception encountered: {ex.Message}", new { pID = _productId.ToString(), sellerID = sellerId.ToString(), contentStoreId = contentStoreId.ToString() }, new { ex.Message, ex.StackTrace, _productId, sellerId, contentStoreId, _processId, _externalIp, DateTime.Now });
                // The error is also recorded in the seller results so the result code written to
                // the log reflects it.
                sellerResults.ExceptionThrown(ex.ToString());
              }
              e.Result = sw.Elapsed.TotalSeconds;
              _dbHelper.AutoMatchLogUpdate(automatchLogId, sellerResults.GetResultCode(), _cbRecheckMatches.Checked, _matchedCount);
            }
            else
            {
              e.Result = sw.Elapsed.TotalSeconds;
              // When the seller row is missing the log is closed with a matched count of 0 instead
              // of the running total.
              _dbHelper.AutoMatchLogUpdate(automatchLogId, sellerResults.GetResultCode(), _cbRecheckMatches.Checked, 0);
            }
            // The last-match record is updated for every dequeued pair, including pairs with no
            // seller row.
            _dbHelper.UpdateProductLastMatchBySeller(_productId, sellerId, contentStoreId, _processId, _externalIp, null, sellerResults);
          }
          e.Result = sw.Elapsed.TotalSeconds;
        }
        while (queuedProduct != null);
      }
      catch (Exception ex)
      {
        _logger?.Error($"exception encountered: {ex.Message}", new { ex.Message, ex.StackTrace });
        Console.WriteLine(ex.Message);
      }
    }

    /// <summary>
    /// UserState here is (remaining in queue, seller id), unlike the string tuples of the product
    /// paths.
    /// </summary>
    private void bwEmergencyMatch_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      _progressBar1.Value = e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage;
      var values = (Tuple<int, int>)e.UserState;      
      _lblMatchedCount.Text = _matchedCount.ToString();
      _lblFailedCount.Text = _failedCount.ToString();
      _lblProductIdMatchStatsCurrent.Text = _productId.ToString();
      _lblTotalInQueueCount.Text = values.Item1.ToString();
      _lblSellerIdMatchStatsCurrent.Text = values.Item2.ToString();
    }

    /// <summary>
    /// async void lets the handler wait without blocking the UI thread; the next pass starts after
    /// the delay unless Exit is ticked first.
    /// </summary>
    private async void bwEmergencyMatch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      var res = e.Result as Tuple<string, double>;
      _lblQueueStatusMessage.Text = res?.Item1;
      var elapsedSeconds = res?.Item2 ?? (e.Result as double? ?? 0);
      _lblElapsed.Text = string.Format("{0} seconds", Math.Round(elapsedSeconds, 2));
      
      if (!_cbExit.Checked)
      {
        _lblTotalInQueueCount.Text = "Sleeping for 2 hours";
        // 7,200,000 ms is 2 hours, the pause between passes over the emergency queue.
        await Task.Delay(7200000);
        _bwEmergencyMatch.RunWorkerAsync();
      }
      
    }

    /// <summary>
    /// Same single-seller loop as the emergency worker, but it reads from the recheck queue, whose
    /// packets carry a long as Item1.
    /// </summary>
    private void bwAmazonRecheck_DoWork(object sender, DoWorkEventArgs e)
    {
      var sw = Stopwatch.StartNew();
      try
      {
        int productsToProcess = MatchFinder.GetAmazonRecheckMatchQueueCount();
        _currentProductMatchCount = 0;
        _bwAmazonRecheck.ReportProgress(0, new Tuple<int, int>(productsToProcess, 0));
        Tuple<long, int, int> sellerPair;
        do
        {
          sellerPair = MatchFinder.GetNextAmazonRecheckMatchPacket();

          if (sellerPair != null)
          {
            _productId = sellerPair.Item2;
            int sellerId = sellerPair.Item3;
            int automatchLogId = _dbHelper.AutoMatchLogInsert(_productId, sellerId, _processId, _version, _externalIp);
            if (automatchLogId == -1)
            {
              e.Result = new Tuple<string, double>("Error logging match", sw.Elapsed.TotalSeconds);
              return;
            }
            var contentStoreId = 0L;
            var sellerResults = new AutomatchProcessLogger();
            _dbHelper.InsertAutomatchProductSellerLastUpdated(_productId, sellerId, contentStoreId, _processId, _externalIp);
            var dvSellerCheck = MatchFinder.GetSellerList(_productId, true, true, sellerId, string.Empty, sellerResults, false);
            if (dvSellerCheck != null && dvSellerCheck.Count > 0)
            {
              try
              {
                MatchFinder.ProcessOneSeller(dvSellerCheck[0], _cbRecheckMatches.Checked, _productId, automatchCreatedById, _rbUseSaved.Checked, sellerResults, ref contentStoreId);
                if (sellerResults.IsSuccess)
                {
                  _logger?.Info($"Match found for product {_productId} at seller {dvSellerCheck[0]}");
                  _matchedCount++;
                }
                else
                {
                  _logger?.Info($"Match not found for product {_productId} at seller {dvSellerCheck[0]}");
                  _failedCount++;
                }
                productsToProcess = Math.Max(productsToProcess, ++_currentProductMatchCount);
                int progressPercentage = _currentProductMatchCount * 100 / productsToProcess;
                _bwAmazonRecheck.ReportProgress(progressPercentage, new Tuple<int, int>(productsToProcess - _currentProductMatchCount + 1, sellerId));
              }
              catch (Exception ex)
              {
                _logger?.Error($"exception encountered: {ex.Message}", new { ex.Message, ex.StackTrace });
                Console.WriteLine(ex.Message);
                sellerResults.ExceptionThrown(ex.ToString());
              }
              e.Result = sw.Elapsed.TotalSeconds;
              _dbHelper.AutoMatchLogUpdate(automatchLogId, sellerResults.GetResultCode(), _cbRecheckMatches.Checked, _matchedCount);
            }
            else
            {
              e.Result = sw.Elapsed.TotalSeconds;
              _dbHelper.AutoMatchLogUpdate(automatchLogId, sellerResults.GetResultCode(), _cbRecheckMatches.Checked, 0);
            }
            // A content store id of 0 or less after processing is logged as an error; a positive
            // id is logged at information level; the record is updated in both cases.
            if (contentStoreId <= 0)
            {
              _logger?.Error("ProcessMatchSellers - UpdateProductLastMatchBySeller with the values as in metadata:", new { pID = _productId.ToString(), sellerID = sellerId.ToString(), contentStoreId = contentStoreId.ToString() }, new { _productId, sellerId, contentStoreId, _processId, _externalIp, DateTime.Now });
            }
            else
            {
              _logger?.Info("ProcessMatchSellers - UpdateProductLastMatchBySeller with the values as in metadata:", new { pID = _productId.ToString(), sellerID = sellerId.ToString(), contentStoreId = contentStoreId.ToString() }, new { _productId, sellerId, contentStoreId, _processId, _externalIp, DateTime.Now });
            }
            _dbHelper.UpdateProductLastMatchBySeller(_productId, sellerId, contentStoreId, _processId, _externalIp, null, sellerResults);
          }
        }
        while (sellerPair != null);
      }
      catch (Exception ex)
      {
        _logger?.Error($"exception encountered: {ex.Message}", new { ex.Message, ex.StackTrace });
        Console.WriteLine(ex.Message);
      }
    }

    /// <summary>
    /// Mirrors bwEmergencyMatch_ProgressChanged but writes the remaining count to the recheck tab's
    /// queue label.
    /// </summary>
    private void bwAmazonRecheck_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      _progressBar1.Value = e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage;
      var values = (Tuple<int, int>)e.UserState;
      _lblMatchedCount.Text = _matchedCount.ToString();
      _lblFailedCount.Text = _failedCount.ToString();
      _lblProductIdMatchStatsCurrent.Text = _productId.ToString();
      _lblAmazonQueueCount.Text = values.Item1.ToString();
      _lblSellerIdMatchStatsCurrent.Text = values.Item2.ToString();
    }

    private async void bwAmazonRecheck_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      var res = e.Result as Tuple<string, double>;
      _lblQueueStatusMessage.Text = res?.Item1;
      var elapsedSeconds = res?.Item2 ?? (e.Result as double? ?? 0);
      _lblElapsed.Text = string.Format("{0} seconds", Math.Round(elapsedSeconds, 2));
      
      if (!_cbExit.Checked)
      {
        _lblTotalInQueueCount.Text = "Sleeping for 2 hours";
        // Waits the same 2 hours as the emergency worker before the next pass over the recheck
        // queue.
        await Task.Delay(7200000);
        _bwAmazonRecheck.RunWorkerAsync();
      }
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Clears the progress bar, the per-run labels and the per-run counters; the session total and
    /// client-run match total are left alone.
    /// </summary>
    private void ResetLabels()
    {
      _progressBar1.Value = 0;
      _lblTotalSellersCount.Text = _lblMatchedCount.Text = _lblFailedCount.Text = _lblTotalProductsCount.Text = _lblTotalMatchesCount.Text = 
        _lblProductIdMatchStatsCurrent.Text = _lblSellerIdMatchStatsCurrent.Text = "0";
      _currentSellerCount = _matchedCount = _failedCount = _totalSellersCount = _productId = 0;
    }

    /// <summary>
    /// Used when the form runs unattended from a queue: the tabs, option checkboxes, wait box and
    /// Process button all stay off for the rest of the session.
    /// </summary>
    private void DisableAuditPanel()
    {
      _tcMatching.Enabled = false;
      _cbAudit.Enabled = false;
      _cbBypassThreshold.Enabled = false;
      _cbRecheckMatches.Enabled = false;
      _tbWait.Enabled = false;
      _btnProcess.Enabled = false;
    }

    /// <summary>
    /// Stores the audit HTML with the seller id and start time from _famReport, so a report must
    /// exist; the success flag and reason from the store are not used.
    /// </summary>
    private long SaveContentToAlexandria(string message)
    {
      bool success;
      string reason;
      var alexandriaHelper = new AlexandriaHelper();
      var contentStoreId = alexandriaHelper.SaveDataToAlexandriaDataStore(message, _famReport.sellerID, -1, -1, _famReport.startTime, _externalIp, string.Empty, out success, out reason);
      return contentStoreId;
    }
    
    /// <summary>
    /// The service address can be overridden in configuration; the call blocks on .Result, expects
    /// JSON with an Origin field, and returns the loopback address on a non-success status.
    /// </summary>
    private string GetExternalIpAddress()
    {
      var baseAddress = ConfigurationManager.AppSettings["ExternalIpServiceUri"] ?? "https://httpbin.org/ip";
      var http = new HttpClient()
      {
        BaseAddress = new Uri(baseAddress),
        DefaultRequestHeaders =
        {
          Accept = { new MediaTypeWithQualityHeaderValue("application/json") }
        }
      };
      HttpResponseMessage response = http.GetAsync("").Result;
      if (response.IsSuccessStatusCode)
      {
        var dataObjects = response.Content.ReadAsStringAsync();
        var ipResult = JsonConvert.DeserializeObject<OriginJsonResult>(dataObjects.Result);
        return ipResult.Origin;
      }

      Console.WriteLine("{0} ({1})", (int)response.StatusCode, response.ReasonPhrase);
      return "127.0.0.1";

    }

    /// <summary>
    /// Writes the audit HTML to the browser pane and to a file named by timestamp and product id
    /// under the logFilePath setting, and may also store it in the content store.
    /// </summary>
    private void LogAuditMessage(string auditMessage, bool saveToAlexandria = false)
    {

      DateTime dateTime = DateTime.Now.ConvertToPST();
      // The doubled braces are literal braces in string.Format, so the CSS rule survives while {0}
      // takes the message.
      var auditHtml = string.Format("<html><head><style type=\"text/css\"><!--body{{ font: 11px sans-serif;}}--></style></head>{0}</html>", auditMessage);
      _auditTxtBrowser.DocumentText = auditHtml;
      string fileName = string.Format("{0:yyyyMMdd_HHmmss} - {1} Audit.html", dateTime, _productId);
      // With no logFilePath setting the prefix is empty and the file is written under the current
      // directory.
      using (var streamWriter = new StreamWriter(SafeCast.GetDBValue(ConfigurationManager.AppSettings["logFilePath"], string.Empty) + fileName))
      {
        streamWriter.WriteLine(auditHtml);
        if (saveToAlexandria)
        {
          // The content store id is saved into _famReport, so this must run before SaveFamReport
          // for the id to be kept.
          _famReport.alexandriaContentStoreItemID = SaveContentToAlexandria(auditHtml);
        }
      }
    }

    /// <summary>
    /// Uses the audit text that MatchFinder has gathered since the last ClearAuditMessages call.
    /// </summary>
    private void LogAuditMessage(bool saveToAlexandria)
    {
      LogAuditMessage(MatchFinder.AuditMessage, saveToAlexandria);
    }

    /// <summary>
    /// Clears both the browser pane and MatchFinder's gathered text so the next audit covers only
    /// the new run.
    /// </summary>
    private void ClearAuditWindowAndMessages()
    {
      _auditTxtBrowser.DocumentText = string.Empty;
      MatchFinder.ClearAuditMessages();
    }

    /// <summary>
    /// Asks the service for this instance's external IP up to three times; three blank answers tick
    /// Exit so the poll loop stops after the current item.
    /// </summary>
    private void CheckInstanceOnline()
    {
      string ipAddress;
      // Reset on every call, so only failures within one check count toward the limit of three.
      _internetAccessFailureCount = 0;
      do
      {
        using (var service = SelveRiaServiceFactory.Create(false))
        {
          ipAddress = service.GetExternalIPAddress(_processId, _myKey);
        }

        if (string.IsNullOrWhiteSpace(ipAddress))
        {
          _internetAccessFailureCount++;
        }
      }
      while (string.IsNullOrWhiteSpace(ipAddress) && _internetAccessFailureCount < 3);

      if (_internetAccessFailureCount >= 3)
      {
        LogController.LogFileLog(string.Format("{0} - multiple failures accessing the Internet - shutting down automatch", _processId), string.Empty, MessageType.EMERGENCY);
        _cbExit.Checked = true;
      }
      // MatchFinder gets the last answer, which is blank when all three attempts failed.
      MatchFinder.IPAddress = ipAddress;
    }

    /// <summary>
    /// Checked in order; if none of the first three options is checked the result is ProductID.
    /// </summary>
    private ClientProductMatchOptions GetClientProductMatchOptions()
    {
      ClientProductMatchOptions productMatchOption;
      if (_rbAllClientProducts.Checked)
        productMatchOption = ClientProductMatchOptions.AllClientProducts;
      else if (_rbTreeId.Checked)
        productMatchOption = ClientProductMatchOptions.TreeID;
      else if (_rbTag.Checked)
        productMatchOption = ClientProductMatchOptions.Tag;
      else  // _rbProductId.Checked
        productMatchOption = ClientProductMatchOptions.ProductID;
      return productMatchOption;
    }

    /// <summary>
    /// Checked in order; with none of the first four options checked the result is SingleSeller.
    /// </summary>
    private ClientSellerMatchOptions GetClientSellerMatchOptions()
    {
      ClientSellerMatchOptions sellerMatchOption;
      if (_rbAllSellers.Checked)
        sellerMatchOption = ClientSellerMatchOptions.AllSellers;
      else if (_rbClientSellers.Checked)
        sellerMatchOption = ClientSellerMatchOptions.AllClientSellers;
      else if (_rbWidgetConfigSellers.Checked)
        sellerMatchOption = ClientSellerMatchOptions.WidgetConfigured;
      else if (_rbTagSellers.Checked)
        sellerMatchOption = ClientSellerMatchOptions.TagSellers;
      else
        sellerMatchOption = ClientSellerMatchOptions.SingleSeller;
      return sellerMatchOption;
    }

    /// <summary>
    /// Matches the current product against every seller MatchFinder returns, in parallel; each
    /// seller gets its own results object and last-match update, and the shared logger records an
    /// empty list or a failure of the whole step.
    /// </summary>
    private void ProcessMatchSellers(int setSellerId, int createdById, string urlHint, int? batchId, BackgroundWorker bw, AutomatchProcessLogger logger, bool bypassSellerList = false, int waitTimeBetweenRequest = 0)
    {
      try
      {
        // The threshold and recheck flags are read from the checkboxes here, even when the caller
        // is the poll worker.
        var dvSellerCheck = MatchFinder.GetSellerList(_productId, _cbBypassThreshold.Checked, _cbRecheckMatches.Checked, setSellerId, urlHint, logger, bypassSellerList);
        if (dvSellerCheck != null && dvSellerCheck.Count > 0)
        {
          // The unprocessed set is rebuilt for this run, and each seller is removed only after it
          // finishes without an exception.
          _unprocessedSellers.Clear();
          foreach (var seller in dvSellerCheck)
          {
            int sellerId = Convert.ToInt32(((DataRowView)seller)["sellerID"]);
            _unprocessedSellers.TryAdd(sellerId, sellerId);
          }
          _totalSellersCount = dvSellerCheck.Count;
          _currentSellerCount = _matchedCount = _failedCount = 0;
          bw.ReportProgress(0, new Tuple<string, string>(setSellerId.ToString(), string.Empty));
          // The checkbox values are copied once before the parallel loop so every seller uses the
          // same settings.
          var recheckMatches = _cbRecheckMatches.Checked;
          var useSaved = _rbUseSaved.Checked;
          // ReportProgress can be called from thread-pool threads; BackgroundWorker runs the
          // ProgressChanged handler on the UI thread.
          Parallel.ForEach(dvSellerCheck.Cast<DataRowView>(), drvSeller =>
          {
            var results = new AutomatchProcessLogger();
            long contentStoreId = 0;
            int sellerId = 0;
            try
            {
              sellerId = SafeCast.GetDBValue(drvSeller["sellerID"], 0);
              // A start row with content store id 0 is written before matching, so the attempt is
              // recorded even if ProcessOneSeller throws.
              _dbHelper.InsertAutomatchProductSellerLastUpdated(_productId, sellerId, contentStoreId, _processId, _externalIp, batchId);
              MatchFinder.ProcessOneSeller(drvSeller, recheckMatches, _productId, createdById, useSaved, results, ref contentStoreId, waitTimeBetweenRequest);
              if (results.IsSuccess)
              {
                results.MatchSuccessful();
                Interlocked.Increment(ref _totalProductMatchCount);
                Interlocked.Increment(ref _matchedCount);                
              }
              else
              {
                Interlocked.Increment(ref _failedCount);
              }
              // Integer division: the 3rd of 8 sellers gives 3 * 100 / 8 = 37 percent.
              int progressPercentage = Interlocked.Increment(ref _currentSellerCount) * 100 / _totalSellersCount;
              bw.ReportProgress(progressPercentage, new Tuple<string, string>(sellerId.ToString(), string.Empty));
              _unprocessedSellers.TryRemove(sellerId, out int _);
            }
            catch (Exception ex)
            {
              results.ExceptionThrown(ex.ToString());
              _logger?.Error($"ProcessMatchSellers method: exception encountered: {ex.Message} ", new { pID = _productId.ToString(), sellerID = sellerId.ToString(), contentStoreId = contentStoreId.ToString() }, new { ex.Message, ex.StackTrace, _productId, sellerId, contentStoreId, _processId, _externalIp, batchId, DateTime.Now });
            }
            if (contentStoreId <= 0)
            {
              _logger?.Error("ProcessMatchSellers - UpdateProductLastMatchBySeller with the values as in metadata ", new { pID = _productId.ToString(), sellerID = setSellerId.ToString(), contentStoreId = contentStoreId.ToString() }, new { _productId, setSellerId, contentStoreId, _processId, _externalIp, batchId, DateTime.Now });
            }
            else
            {
              _logger?.Info("ProcessMatchSellers - UpdateProductLastMatchBySeller with the values as in metadata ", new { pID = _productId.ToString(), sellerID = sellerId.ToString(), contentStoreId = contentStoreId.ToString() }, new { _productId, sellerId, contentStoreId, _processId, _externalIp, batchId, DateTime.Now });
            }
            // Runs after the try block, so the last-match update happens for each seller even
            // after an exception.
            _dbHelper.UpdateProductLastMatchBySeller(_productId, sellerId, contentStoreId, _processId, _externalIp, batchId, results);
          });
        }
        else
        {
          // With no sellers the shared logger records that fact and one last-match row is written
          // against the requested seller id with content store id 0.
          logger.NoSellersToMatchOn();
          _logger?.Warn("ProcessMatchSellers - dvSellers.Count < 1; UpdateProductLastMatchBySeller with the values as in metadata ", new { metadata = new Dictionary<string, string> { { "pID", _productId.ToString() }, { "sellerID", setSellerId.ToString() }, { "contentStoreId", "0" } }, values = new { _productId, setSellerId, contentStoreId = 0, _processId, _externalIp, batchId, DateTime.Now } });
          _dbHelper.UpdateProductLastMatchBySeller(_productId, setSellerId, 0, _processId, _externalIp, batchId, logger);
        }
      }
      catch (Exception ex)
      {
        _logger?.Error($"ProcessMatchSellers method: exception encountered: {ex.Message} ", new { metadata = new Dictionary<string, string> { { "pID", _productId.ToString() }, { "sellerID", setSellerId.ToString() }, { "contentStoreId", "0" } }, values = new { ex.Message, ex.StackTrace, _productId, setSellerId, contentStoreId = 0, _processId, _externalIp, batchId = batchId, DateTime.Now } });
        logger.ExceptionThrown(ex.ToString());
        _dbHelper.UpdateProductLastMatchBySeller(_productId, setSellerId, 0, _processId, _externalIp, batchId, logger);
      }
    }

    /// <summary>
    /// Client-run counterpart of ProcessMatchSellers: sellers come from the client's seller option,
    /// each result is added to the FAM report, and no last-match rows are written here.
    /// </summary>
    private void ProcessClientMatchSellers(ClientMatchConfigDetails configDetails, AutomatchProcessLogger logger)
    {
      var dvSellerCheck = MatchFinder.GetClientMatchSellerList(_productId, _cbRecheckMatches.Checked,
        configDetails.SellerMatchOptions, Convert.ToInt32(configDetails.ClientID),
        configDetails.WidgetConfigID, configDetails.WidgetTagID, configDetails.SellerID, logger);
      // Unlike the non-client path, this method does not reset the unprocessed set or totals when
      // the list is empty; it only logs a warning.
      if (dvSellerCheck.Count > 0)
      {
        _totalSellersCount = dvSellerCheck.Count;
        _failedCount = _matchedCount = _currentSellerCount = 0;
        _bwClientMatch.ReportProgress(0, new Tuple<string, string>(configDetails.SellerID.ToString(), string.Empty));

        _unprocessedSellers.Clear();
        foreach (DataRowView sellerRow in dvSellerCheck)
        {
          int sellerId = Convert.ToInt32(sellerRow["sellerID"]);
          _unprocessedSellers.TryAdd(sellerId, sellerId);
        }

        var recheckMatches = _cbRecheckMatches.Checked;
        var useSaved = _rbUseSaved.Checked;
        Parallel.ForEach(dvSellerCheck.Cast<DataRowView>(), drvSeller =>
        {
          try
          {
            int sellerId = SafeCast.GetDBValue(drvSeller["sellerID"], 0);
            var results = new AutomatchProcessLogger();
            var famReportUpdate = new FAMReportUpdate { productID = _productId };

            #region ProductMatchTimeOutDelaySeconds
            // Example: a wait of "3" becomes TimeSpan 3 s and then 3000 ms; blank or non-numeric
            // text gives 0.
            int seconds = 0;
            int.TryParse(configDetails.TimeBetweenCallInSeconds, out seconds);

            TimeSpan time = TimeSpan.FromSeconds(seconds);
            int waitTimeBetweenRequest = Convert.ToInt32(time.TotalMilliseconds);
            #endregion

            // This overload also takes the FAM update object, so ProcessOneSeller can fill its
            // details for the report.
            MatchFinder.ProcessOneSeller(drvSeller, recheckMatches, _productId, automatchCreatedById, useSaved, famReportUpdate, results, waitTimeBetweenRequest);
            if (results.IsSuccess)
            {
              Interlocked.Increment(ref _totalProductMatchCount);
              // The interlocked result is stored, so the report holds the latest count seen from
              // any thread.
              _famReport.matchesSuccessCount = Interlocked.Increment(ref _matchedCount);
              famReportUpdate.success = true;
            }
            else
            {
              _famReport.matchesFailedCount = Interlocked.Increment(ref _failedCount);
              famReportUpdate.success = false;
            }
            famReportUpdate.debugHTML = results.ToString();
            // Reads the digits that follow the ProductMatchID label and its fixed font markup in
            // the results HTML; if the markup is not found TryParse fails and the field is left
            // unset.
            if (int.TryParse(Regex.Match(results.ToString(), @"ProductMatchID: <font size=""3"" color=""RoyalBlue"" face=""Cambria""><b>(?<result>\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups["result"].Value, out int productMatchID))
            {
              famReportUpdate.productMatchID = productMatchID;
            }
            if (int.TryParse(Regex.Match(results.ToString(), @"_matchpoints: <font size=""3"" color=""RoyalBlue"" face=""Cambria""><b>(?<result>\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups["result"].Value, out int matchPoints))
            {
              famReportUpdate.matchPoints = matchPoints;
            }                        
            famReportUpdate.errorMessageID = GetErrorMessageId(results.ToString());
            // Same integer percentage as the other seller loops, based on the list size set above.
            int progressPercentage = Interlocked.Increment(ref _currentSellerCount) * 100 / _totalSellersCount;
            _bwClientMatch.ReportProgress(progressPercentage, new Tuple<string, string>(sellerId.ToString(), string.Empty));
            _unprocessedSellers.TryRemove(sellerId, out int _);
            _famReport.famReportUpdateList.Add(famReportUpdate);

          }
          catch (Exception ex)
          {
            _logger?.Error($"ProcessClientMatchSellers method: exception encountered: {ex.Message} ", new { metadata = new Dictionary<string, string> { { "pID", _productId.ToString() } }, values = new { ex.Message, ex.StackTrace, _productId, _processId, _externalIp, DateTime.Now } });
          }
        });
      }
      else
      {
        _logger?.Warn("ProcessClientMatchSellers method - dvSellers.Count < 1; No further action taken", new { metadata = new Dictionary<string, string> { { "pID", _productId.ToString() }, { "contentStoreID", "0" } }, values = new { _productId, _processId, contentStoreID = 0, _externalIp, DateTime.Now } });
      }
    }

    /// <summary>
    /// Maps the text captured from the results HTML to a log code: empty text gives noPricenoMatch,
    /// any other text gives NotSet.
    /// </summary>
    private int GetErrorMessageId(string resultsHtml)
    {
      var errorMessage = Regex.Match(resultsHtml, @"", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups["result"].Value;
      switch (errorMessage)
      {
        case "":
          return (int)MatcherLogCode.noPricenoMatch;
        default:
          return (int)MatcherLogCode.NotSet;
      }
    }


    /// <summary>
    /// First pass for products with regional matches: sellers without postal codes, processed in
    /// parallel with the same bookkeeping as ProcessMatchSellers, but with the flags passed in by
    /// the caller.
    /// </summary>
    private void ProcessMatchNonRegionalSellers(int setSellerId, string urlHint, int clientId, int createdById, bool bypassThreshold, bool recheckMatches, bool useSavedUrl, int? batchId, BackgroundWorker bw, AutomatchProcessLogger logger)
    {
      var dvFilterSellers = MatchFinder.GetNonRegionalSellerList(_productId, bypassThreshold, recheckMatches, setSellerId, urlHint, clientId, logger);
      
      // The null-conditional test treats a null list as empty, so both lead to the single fallback
      // last-match row below.
      if (dvFilterSellers?.Count > 0)
      {
        _unprocessedSellers.Clear();
        foreach (var seller in dvFilterSellers)
        {
          int sellerId = Convert.ToInt32(((DataRowView)seller)["sellerID"]);
          _unprocessedSellers.TryAdd(sellerId, sellerId);
        }
        _logger?.Info($"Processing matches for {_unprocessedSellers.Count} regional sellers");
        _totalSellersCount = dvFilterSellers.Count;
        _currentSellerCount = _matchedCount = _failedCount = 0;
        bw.ReportProgress(0, new Tuple<string, string>(setSellerId.ToString(), string.Empty));
        Parallel.ForEach(dvFilterSellers.Cast<DataRowView>(), drvSeller =>
        {
          var results = new AutomatchProcessLogger();
          long contentStoreId = 0;
          int sellerId = 0;
          try
          {            
            sellerId = SafeCast.GetDBValue(drvSeller["sellerID"], 0);
            // The start row always records content store id 0; the final update below stores the
            // id that ProcessOneSeller returned.
            _dbHelper.InsertAutomatchProductSellerLastUpdated(_productId, sellerId, 0, _processId, _externalIp, batchId);
            MatchFinder.ProcessOneSeller(drvSeller, recheckMatches, _productId, createdById, useSavedUrl, results, ref contentStoreId);
            if (results.IsSuccess)
            {
              Interlocked.Increment(ref _totalProductMatchCount);
              Interlocked.Increment(ref _matchedCount);
            }
            else
            {
              Interlocked.Increment(ref _failedCount);
            }
            int progressPercentage = Interlocked.Increment(ref _currentSellerCount) * 100 / _totalSellersCount;
            bw.ReportProgress(progressPercentage, new Tuple<string, string>(sellerId.ToString(), string.Empty));
            _unprocessedSellers.TryRemove(sellerId, out int _);
          }
          catch (Exception ex)
          {
            results.ExceptionThrown(ex.ToString());
            _logger?.Error($"ProcessMatchNonRegionalSellers method: exception encountered: {ex.Message} ", new { pID = _productId.ToString(), sellerID = sellerId.ToString(), contentStoreID = contentStoreId.ToString() }, new { ex.Message, ex.StackTrace, _productId, sellerId, contentStoreId, _processId, _externalIp, batchId = batchId, DateTime.Now });
          }
          if (contentStoreId <= 0)
          {
            _logger?.Error($"ProcessMatchNonRegionalSellers method: UpdateProductLastMatchBySeller with the values as in metadata", new { pID = _productId.ToString(), sellerID = sellerId.ToString(), contentStoreID = contentStoreId.ToString() }, new { _productId, sellerId, contentStoreId, _processId, _externalIp, batchId, DateTime.Now });
          }
          else
          {
            _logger?.Info($"ProcessMatchNonRegionalSellers method: UpdateProductLastMatchBySeller with the values as in metadata", new { pID = _productId.ToString(), sellerID = sellerId.ToString(), contentStoreID = contentStoreId.ToString() }, new { _productId, sellerId, contentStoreId, _processId, _externalIp, batchId, DateTime.Now });
          }
          // Called outside the try block, so every seller in the list gets a last-match update
          // even after an exception.
          _dbHelper.UpdateProductLastMatchBySeller(_productId, sellerId, contentStoreId, _processId, _externalIp, batchId, results);
        });
      }
      else
      {
        _logger?.Warn($"ProcessMatchNonRegionalSellers method - dvFilterSellers.Count < 1; UpdateProductLastMatchBySeller with the values as in metadata", new { metadata = new Dictionary<string, string> { { "pID", _productId.ToString() }, { "sellerID", setSellerId.ToString() }, { "contentStoreID", "0" } }, values = new { _productId, setSellerId, contentStoreId = 0, _processId, _externalIp, batchId, DateTime.Now } });
        _dbHelper.UpdateProductLastMatchBySeller(_productId, setSellerId, 0, _processId, _externalIp, batchId, logger);
      }
    }

    /// <summary>
    /// Client-run first pass for regional products; errors go into the caller's shared logger, and
    /// no last-match rows are written.
    /// </summary>
    private void ProcessClientMatchNonRegionalSellers(ClientMatchConfigDetails configDetails, int createdById, AutomatchProcessLogger logger)
    {
      var dvFilterSellers = MatchFinder.GetClientMatchNonRegionalSellerList(_productId, _cbRecheckMatches.Checked,
          configDetails.SellerMatchOptions, Convert.ToInt32(configDetails.ClientID),
          configDetails.WidgetConfigID, configDetails.WidgetTagID, configDetails.SellerID, logger);

      if (dvFilterSellers.Count > 0)
      {
        _totalSellersCount = dvFilterSellers.Count;
        _failedCount = _matchedCount = _currentSellerCount = 0;
        _bwClientMatch.ReportProgress(0, new Tuple<string, string>(configDetails.SellerID.ToString(), string.Empty));

        _unprocessedSellers.Clear();
        foreach (DataRowView sellerRow in dvFilterSellers)
        {
          int sellerId = Convert.ToInt32(sellerRow["sellerID"]);
          _unprocessedSellers.TryAdd(sellerId, sellerId);
        }

        var recheckMatches = _cbRecheckMatches.Checked;
        var useSaved = _rbUseSaved.Checked;

        Parallel.ForEach(dvFilterSellers.Cast<DataRowView>(), drvSeller =>
        {
          long contentStoreID = 0;
          try
          {
            int sellerId = SafeCast.GetDBValue(drvSeller["sellerID"], 0);
            var results = new AutomatchProcessLogger();
            // The content store id is only logged here; it is not saved to a last-match record in
            // this path.
            MatchFinder.ProcessOneSeller(drvSeller, recheckMatches, _productId, createdById, useSaved, results, ref contentStoreID);
            _logger?.Info($"ProcessClientMatchNonRegionalSellers method - ProcessONeSeller values:", new { pID = _productId.ToString(), sellerID = sellerId.ToString(), contentStoreID = contentStoreID.ToString() }, new { _productId, sellerId, contentStoreID, _processId, _externalIp, DateTime.Now });
            if (results.IsSuccess)
            {              
              Interlocked.Increment(ref _totalProductMatchCount);
              Interlocked.Increment(ref _matchedCount);
            }
            else
            {
              Interlocked.Increment(ref _failedCount);
            }
            int progressPercentage = Interlocked.Increment(ref _currentSellerCount) * 100 / _totalSellersCount;
            _bwClientMatch.ReportProgress(progressPercentage, new Tuple<string, string>(sellerId.ToString(), string.Empty));
            _unprocessedSellers.TryRemove(sellerId, out int _);
          }
          catch (Exception ex)
          {
            logger.ExceptionThrown(ex.ToString());
            _logger?.Error($"ProcessClientMatchNonRegionalSellers method - exception encountered: {ex.Message}:", new { pID = _productId.ToString(), contentStoreID = contentStoreID.ToString() }, new { ex.Message, ex.StackTrace, _productId, contentStoreID, _processId, _externalIp, DateTime.Now });

          }

        });
      }
      else
      {
        _logger?.Warn($"ProcessClientMatchNonRegionalSellers method - dvSellers.Count < 1", new { metadata = new Dictionary<string, string> { { "pID", _productId.ToString() } }, values = new { _productId, _processId, _externalIp, DateTime.Now } });
      }
    }

    /// <summary>
    /// Second pass for regional products: every row is one seller and postal code pair, so a seller
    /// with three postal codes adds three to the total and is matched three times.
    /// </summary>
    private void ProcessMatchRegionalSellers(int setSellerId, int clientId, bool bypassThreshold, bool recheckMatches, bool useSavedUrl, BackgroundWorker bw, AutomatchProcessLogger logger)
    {
      var dvSellerFilter = MatchFinder.GetRegionalSellerList(_productId, bypassThreshold, recheckMatches, setSellerId, clientId, logger);
      if (dvSellerFilter?.Count > 0)
      {
        _totalSellersCount = dvSellerFilter.Count;
        _currentSellerCount = _matchedCount = _failedCount = 0;
        _unprocessedSellerPostalCodes.Clear();
        foreach (var seller in dvSellerFilter)
        {
          int sellerId = Convert.ToInt32(((DataRowView)seller)["sellerID"]);
          string postalCode = ((DataRowView)seller)["postalCode"].ToString();
          // Builds a list of postal codes per seller; the first time a seller appears, a progress
          // report shows that postal code.
          if (!_unprocessedSellerPostalCodes.TryGetValue(sellerId, out List<string> postalCodes))
          {
            postalCodes = new List<string>() { postalCode };
            _unprocessedSellerPostalCodes.TryAdd(sellerId, postalCodes);
            bw.ReportProgress(0, new Tuple<string, string>(setSellerId.ToString(), postalCode));
          }
          else
          {
            postalCodes.Add(postalCode);
          }
        }
        // Per-postal-code matching uses the fixed automatchCreatedById and records no content
        // store id or last-match row.
        Parallel.ForEach(dvSellerFilter.Cast<DataRowView>(), drvSeller =>
        {
          try
          {
            int sellerId = SafeCast.GetDBValue(drvSeller["sellerID"], 0);
            string postalCode = SafeCast.GetDBValue(drvSeller["postalCode"], string.Empty);
            var results = new AutomatchProcessLogger();
            MatchFinder.ProcessOneSellerByPostalCode(drvSeller, recheckMatches, _productId, automatchCreatedById, useSavedUrl, postalCode, results);

            if (results.IsSuccess)
            {              
              Interlocked.Increment(ref _matchedCount);
              Interlocked.Increment(ref _totalProductMatchCount);
            }
            else
            {
              Interlocked.Increment(ref _failedCount);
            }
            int progressPercentage = Interlocked.Increment(ref _currentSellerCount) * 100 / _totalSellersCount;
            bw.ReportProgress(progressPercentage, new Tuple<string, string>(sellerId.ToString(), postalCode));

            if (_unprocessedSellerPostalCodes.TryGetValue(sellerId, out List<string> postalCodes))
            {
              // The list is shared between threads handling the same seller, so it is locked while
              // a code is removed. Example: seller 7 with [A, B] becomes [B] after A, and its
              // entry is dropped after B.
              lock (postalCodes)
              {
                postalCodes.Remove(postalCode);
                if (postalCodes.Count == 0)
                {
                  _unprocessedSellerPostalCodes.TryRemove(sellerId, out _);
                }
              }
            }
          }
          catch (Exception ex)
          {
            logger.ExceptionThrown(ex.ToString());
            _logger?.Error($"ProcessMatchRegionalSellers method - exception encountered: {ex.Message}:", new { metadata = new Dictionary<string, string> { { "pID", _productId.ToString() }, { "sellerID", setSellerId.ToString() } }, values = new { ex.Message, ex.StackTrace, _productId, _processId, _externalIp, DateTime.Now } });
          }
        });
      }
    }
    /// <summary>
    /// Client-run version of ProcessMatchRegionalSellers; the seller list comes from the client
    /// options, and the first progress report for each seller shows that seller's own id.
    /// </summary>
    private void ProcessClientMatchRegionalSellers(ClientMatchConfigDetails configDetails, AutomatchProcessLogger logger)
    {
      var dvSellerFilter = MatchFinder.GetClientMatchRegionalSellerList(_productId, _cbRecheckMatches.Checked,
                               configDetails.SellerMatchOptions, Convert.ToInt32(configDetails.ClientID),
                               configDetails.WidgetConfigID, configDetails.WidgetTagID, configDetails.SellerID, logger);
      if (dvSellerFilter.Count > 0)
      {
        _totalSellersCount = dvSellerFilter.Count;
        _currentSellerCount = _matchedCount = _failedCount = 0;
        _unprocessedSellerPostalCodes.Clear();
        foreach (var seller in dvSellerFilter)
        {
          int sellerId = Convert.ToInt32(((DataRowView)seller)["sellerID"]);
          string postalCode = ((DataRowView)seller)["postalCode"].ToString();
          if (!_unprocessedSellerPostalCodes.TryGetValue(sellerId, out List<string> postalCodes))
          {
            postalCodes = new List<string>() { postalCode };
            _unprocessedSellerPostalCodes.TryAdd(sellerId, postalCodes);
            _bwClientMatch.ReportProgress(0, new Tuple<string, string>(sellerId.ToString(), postalCode));
          }
          else
          {
            postalCodes.Add(postalCode);
          }
        }

        var recheckMatches = _cbRecheckMatches.Checked;
        var useSaved = _rbUseSaved.Checked;

        Parallel.ForEach(dvSellerFilter.Cast<DataRowView>(), drvSeller =>
         {
           try
           {
             int sellerId = SafeCast.GetDBValue(drvSeller["sellerID"], 0);
             string postalCode = SafeCast.GetDBValue(drvSeller["postalCode"], string.Empty);
             var results = new AutomatchProcessLogger();
             MatchFinder.ProcessOneSellerByPostalCode(drvSeller, recheckMatches, _productId, automatchCreatedById, useSaved, postalCode, results);
             if (results.IsSuccess)
             {
               Interlocked.Increment(ref _totalProductMatchCount);
               Interlocked.Increment(ref _matchedCount);
             }
             else
             {
               Interlocked.Increment(ref _failedCount);
             }
             int progressPercentage = Interlocked.Increment(ref _currentSellerCount) * 100 / _totalSellersCount;
             _bwClientMatch.ReportProgress(progressPercentage, new Tuple<string, string>(sellerId.ToString(), postalCode));

             if (_unprocessedSellerPostalCodes.TryGetValue(sellerId, out List<string> postalCodes))
             {
               lock (postalCodes)
               {
                 postalCodes.Remove(postalCode);
                 if (postalCodes.Count == 0)
                 {
                   _unprocessedSellerPostalCodes.TryRemove(sellerId, out _);
                 }
               }
             }
           }
           catch (Exception ex)
           {
             _logger?.Error($"ProcessMatchRegionalSellers method - exception encountered: {ex.Message}:", new { metadata = new Dictionary<string, string> { { "pID", _productId.ToString() } }, values = new { ex.Message, ex.StackTrace, _productId, _processId, _externalIp, DateTime.Now } });
             logger.ExceptionThrown(ex.ToString());
           }
         });
      }
    }

    /// <summary>
    /// Seller id 0 means no single seller was given and selects automatchCreatedById; any other
    /// value, negatives included, selects amazonPartialCreatedById.
    /// </summary>
    private int GetCreatedById(int sellerId)
    {
      return sellerId == 0 ? automatchCreatedById : amazonPartialCreatedById;
    }
    #endregion

    /// <summary>
    /// Wired to the Exit button; refuses while any of the five workers is busy, otherwise ends the
    /// process at once with code 0.
    /// </summary>
    private void _btnExit_Click(object sender, EventArgs e)
    {
      if (_bwProductMatch.IsBusy || _bwClientMatch.IsBusy || _bwEmergencyMatch.IsBusy || _bwPollQueue.IsBusy || _bwAmazonRecheck.IsBusy)
      {
        MessageBox.Show("Please wait until process has completed before exiting the application.");
      }
      else
      {
        Environment.Exit(0);
      }
    }

    /// <summary>
    /// Cancels a close from the window frame or Application.Exit while any worker is still running.
    /// </summary>
    private void AutomatchTestHarness_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (_bwProductMatch.IsBusy || _bwClientMatch.IsBusy || _bwEmergencyMatch.IsBusy || _bwPollQueue.IsBusy || _bwAmazonRecheck.IsBusy)
      {
        MessageBox.Show("Please wait until process finishes before closing the application");
        e.Cancel = true;
      }
    }

    /// <summary>
    /// Ends the process after the form has closed, so no foreground threads or pending delayed
    /// restarts keep it alive.
    /// </summary>
    private void AutomatchTestHarness_FormClosed(object sender, FormClosedEventArgs e)
    {
      Environment.Exit(0);
    }

    
  }
}
