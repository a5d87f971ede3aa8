/*
 * Backs a capture dialog. Choosing a card type derives a data rate, a default polling command and
 * its CRC flag. The capture command passes these, with the timeout, to WaveformReplayerController,
 * which captures into a fresh temporary file. The view model registers itself on the controller at
 * construction, and capture is enabled only while the controller reports a coupler waveform
 * available. Capturing and closing both end by sending a close-dialog message through the MVVM
 * Light messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MPModel.Tools.Wpf;
using MPScript.Annotations;
using MPSDK.MPCom.Enumeration.ContactLess;
using MPSimulator.Business;

namespace MPSimulator.ViewModels.Waveform
{
    [UsedImplicitly]
    public class WaveformReplayerViewModel : ViewModelBase
    {
        #region Fields

        private string _pollingCommand;
        private int _scenarioTimeout;
        private readonly WaveformReplayerController _controller;
        private System.Threading.CancellationTokenSource _cancelSource;
        private EClCardType _cardType; 
        private EClDataRateRx _dataRate;
        private bool _addCrcPcd;
        #endregion

        #region Constructors

        public WaveformReplayerViewModel(WaveformReplayerController controller)
        {
             _controller = controller;
            // Gives the controller a reference back to this view model, so the two are linked both
            // ways.
            _controller.Replayer = this;
            CaptureCommand = new RelayCommand(OnCaptureCommand, IsCouplerAble);
            CloseCommand = new RelayCommand(OnClose);

            // ScenarioTimeout starts at 2000 and is passed unchanged to the capture.
            _scenarioTimeout = 2000;
            // The default polling command matches the Type A case in UpdateDefaultPolling.
            _pollingCommand = "26";
        }

        #endregion

        #region Methods

        private void OnClose()
        {
            // Cancels any token source before the close message goes out; nothing happens when
            // none is set.
            CancelExecution();
            Messenger.Default.Send(new MPModel.Messages.CloseModalDialogMessage());
        }

        private void CancelExecution()
        {
            if (_cancelSource != null)
            {
                _cancelSource.Cancel();
            }
        }

        private bool IsCouplerAble()
        {
            return _controller.CouplerWaveformAvailable();
        }
        #endregion
        #region Properties

        public RelayCommand CaptureCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        public string PollingCommand
        {
            get { return _pollingCommand; }
            set
            {
                _pollingCommand = value;
                RaisePropertyChanged("PollingCommand");
            }
        }

        public bool AddCrcPcd
        {
            get { return _addCrcPcd; }
            set
            {
                if (_addCrcPcd == value)
                {
                    return;
                }

                _addCrcPcd = value;
                RaisePropertyChanged("AddCrcPcd");
            }
        }

        public int ScenarioTimeout
        {
            get { return _scenarioTimeout; }
            set
            {
                _scenarioTimeout = value;
                RaisePropertyChanged("ScenarioTimeout");
            }
        }

        public string CaptureFileName { get; set; }

        public EClCardType CardType
        {
            get { return _cardType; }
            set
            {
                // Set skips the notification when the value is unchanged, but the lines after it
                // still run. The data rate and default polling are therefore reapplied on every
                // assignment.
                Set(() => CardType, ref _cardType, value);
                if (_cardType == EClCardType.Type_F_212)
                {
                    DataRate = EClDataRateRx.DR_ASK_212;
                }
                else if (_cardType == EClCardType.Type_F_424)
                {
                    DataRate = EClDataRateRx.DR_ASK_424;
                }
                else
                {
                    // Every card type other than the two Type F ones maps to 106; choosing
                    // CLT_ISO14443_4B_ATQB, for example, gives DR_ASK_106.
                    DataRate = EClDataRateRx.DR_ASK_106;
                }
                // Whenever the card type is set to one handled in UpdateDefaultPolling, this
                // replaces any polling command or CRC flag the user typed.
                UpdateDefaultPolling();
            }
        }

        public EClDataRateRx DataRate
        {
            get { return _dataRate; }

            set
            {
                Set(() => DataRate, ref _dataRate, value);
            }
        }

        public List<EClCardType> CardTypes
        {
            get
            {
                // Builds a new list on each read, limited to the five card types the dialog
                // offers.
                return Enum.GetValues(typeof(EClCardType)).Cast<EClCardType>().Where(
                    t => t == EClCardType.CLT_ISO14443_4A_ATQA ||
                         t == EClCardType.CLT_ISO14443_4B_ATQB ||
                         t == EClCardType.Type_F_212 ||
                     t == EClCardType.Type_F_424 ||
                         t == EClCardType.CLT_ISOVCD_ICODE2).ToList();
            }
        }

        public List<EClDataRateRx> DataRates
        {
            get { 
                // Filters data rates the same way. The list follows the order Enum.GetValues
                // returns, not the order of the conditions.
                return Enum.GetValues(typeof(EClDataRateRx)).Cast<EClDataRateRx>().Where(
                    t => t == EClDataRateRx.DR_ASK_106 ||
                         t == EClDataRateRx.DR_ASK_212 ||
                     t == EClDataRateRx.DR_ASK_848 ||
                     t == EClDataRateRx.DR_ASK_424
                    ).ToList();
            }
        }

        public int GetDelay()
        {
            return _controller.GetDelay(_cardType);
        }




        private void UpdateDefaultPolling()
        {
            // Card types without a case keep whatever polling command and CRC flag were set
            // before.
            switch (_cardType)
            {
                case EClCardType.CLT_ISO14443_4A_ATQA:
                    PollingCommand = "26";
                    AddCrcPcd = false;
                    break;
                case EClCardType.CLT_ISO14443_4B_ATQB:
                   PollingCommand = "050000";
                    AddCrcPcd = true;
                    break;
               // Type_F_106 shares the Type F polling command even though CardTypes does not offer
               // it.
               case EClCardType.Type_F_106:
                case EClCardType.Type_F_424:
                case EClCardType.Type_F_212:
                    PollingCommand = "0600FFFF0000";
                    AddCrcPcd = true;
                    break;
                case EClCardType.CLT_ISOVCD_ICODE2:
                    PollingCommand = "260100";
                    AddCrcPcd = true;
                    break;
            }
        }


        private void OnCaptureCommand()
        {
            try
            {
                // The temporary file name is put on the controller before capturing.
                // CaptureFileName is read back from the controller only after the capture returns.
                _controller.TempFile = MPModel.Tools.TempFileTools.GetTempFileName();
                _controller.CaptureWaveformPcd(_cardType, _dataRate, PollingCommand, ScenarioTimeout, _addCrcPcd);
                CaptureFileName = _controller.TempFile;
            }
            catch (Exception ex)
            {
                // On failure the message is shown and CaptureFileName keeps its previous value,
                // because the assignment above is skipped.
                MessageBoxTools.ShowModal(ex.Message);

            }
            // Runs after success and after a handled failure alike, so the dialog closes either
            // way.
            OnClose();
        }

        #endregion
    }
}
