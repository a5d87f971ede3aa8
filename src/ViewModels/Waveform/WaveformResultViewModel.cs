/*
 * Base class for waveform result view models: it owns the view, binds the view to itself, and
 * declares the members each waveform type fills in.
 */
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using MPSDK.MPCom.Enumeration.ContactLess;
using MPSDK.Scope.MeasurementResult;
using MPSDK.SignalGeneration;

namespace MPSimulator.ViewModels.Waveform
{
    public abstract class WaveformResultViewModel : ViewModelBase
    {
        public UserControl View { get; private set; }
        public bool SolutionFound { get; set; }
        public WaveShapeReturn WaveformParameters { get; set; }

        protected WaveformResultViewModel(UserControl view)
        {
            // view must not be null. Setting DataContext here makes the view's bindings resolve
            // against the subclass instance.
            View = view;
            View.DataContext = this;
            // Every new instance starts with no solution found; the subclasses shown never set it.
            SolutionFound = false;
        }

        public abstract void SetResult(PcdWaveformMeasurement waveform, bool isExpected);
        public abstract WaveShapeParameters GetNewParameters();
        public abstract EClCardType GetCardType();
        public abstract EClDataRateRx GetDataRate();
        public abstract void ClearResults(bool onlyGenerated);
    }
}
