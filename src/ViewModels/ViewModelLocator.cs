/*
 * Keeps one shared locator that makes MvvmLight's SimpleIoc the service locator, registers the
 * model and both controllers as given instances, and registers the two view models by type. The
 * plugin must call Init before SimulatorPlayerViewModel is read, because resolution goes through
 * ServiceLocator.Current.
 */
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using MPSimulator.Business;
using MPSimulator.Models;
using MPSimulator.ViewModels.Waveform;

namespace MPSimulator.ViewModels
{
    internal class ViewModelLocator
    {
        #region Static

        private static ViewModelLocator _instance;
        public static ViewModelLocator Instance
        {
            get
            {
                // The instance is created on first access and reused after that.
                return _instance ?? (_instance = new ViewModelLocator());
            }
        }

        #endregion

        #region Public Fields

        public bool IsInDesignMode
        {
            get
            {
                // The design-mode flag is read once from the default metadata of
                // IsInDesignModeProperty and cached after that.
                if (_isInDesignMode.HasValue) return _isInDesignMode.Value;

                _isInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement)).Metadata.DefaultValue;

                return _isInDesignMode.Value;
            }
        }

        public SimulatorPlayerViewModel SimulatorPlayerViewModel
        {
            get
            {
                // Resolved from SimpleIoc on every read, which returns the same default instance
                // each time.
                return ServiceLocator.Current.GetInstance<SimulatorPlayerViewModel>();
            }
        }

        #endregion

        #region Methods

        public void Init(SimulatorPlayerModel model, SimulatorPlayerController simulatorController, WaveformReplayerController waveformReplayer)
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // The factories return the exact objects passed in, so the view models share the
            // plugin's model and controllers.
            SimpleIoc.Default.Register(() => model);
            SimpleIoc.Default.Register(() => simulatorController);
            SimpleIoc.Default.Register(() => waveformReplayer);

            SimpleIoc.Default.Register<SimulatorPlayerViewModel>();
            SimpleIoc.Default.Register<WaveformReplayerViewModel>();
        }

        #endregion

        #region Members

        private bool? _isInDesignMode;
        #endregion


        public void CleanUp()
        {
        }
    }
}
