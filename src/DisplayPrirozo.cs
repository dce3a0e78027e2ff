/*
 * A bindable list item for one discovered machine, whose derived properties (connectable, opacity,
 * searching) are computed from the scan and current-state flags. Each setter of those flags raises
 * change notifications for the derived properties that depend on it.
 */
using Plugin.BLE.Abstractions.Contracts;
using Prism.Mvvm;
using JalviFen.Core.Modules;
using JalviFen.Enums;
using JalviFen.Modules;
using System;
using Xamarin.Forms;

namespace JalviFen
{
    public class DisplayPrirozo : BindableBase
    {
        private string _name;
        private bool _discoveredThisScan;
        private bool _discoveredLastScan;
        private bool _isConnecting;
        private bool _isBusy;
        private ImageSource _imgsnooz;
        private bool _isOptionsVisible;
        private bool _isCurrent;

        public string Name 
        { 
            get => _name; 
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Get-only, so an item keeps its device id for its whole life.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// A machine seen in either the current or the previous scan stays connectable, so missing
        /// it in one scan does not grey it out.
        /// </summary>
        public bool IsConnectable 
        { 
            get => DiscoveredThisScan || DiscoveredLastScan;
        }

        public double OpacityPrirozo
        {
            // For example, found in neither scan gives 0.3, found in either scan gives 1.
            get => IsConnectable ? 1 : 0.3;
        }

        public bool IsSearchingFor
        {
            // True for a machine that is not connectable and not the current one.
            get => !IsConnectable && !IsCurrent;
        }

        public bool DiscoveredThisScan 
        { 
            get => _discoveredThisScan;
            set 
            {
                // The derived properties are raised even when SetProperty found the value
                // unchanged.
                SetProperty(ref _discoveredThisScan, value);
                RaisePropertyChanged(nameof(IsConnectable));
                RaisePropertyChanged(nameof(OpacityPrirozo));
                RaisePropertyChanged(nameof(IsSearchingFor));
            } 
        }

        public bool DiscoveredLastScan 
        { 
            get => _discoveredLastScan;
            set 
            {
                SetProperty(ref _discoveredLastScan, value);
                RaisePropertyChanged(nameof(IsConnectable));
                RaisePropertyChanged(nameof(OpacityPrirozo));
                RaisePropertyChanged(nameof(IsSearchingFor));
            } 
        }

        public bool IsConnecting 
        { 
            get => _isConnecting;
            set => SetProperty(ref _isConnecting, value);
        }

        public bool IsBusy 
        { 
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public ImageSource ImgPrirozo 
        { 
            get => _imgsnooz;
            set => SetProperty(ref _imgsnooz, value);
        }

        public bool IsOptionsVisible 
        { 
            get => _isOptionsVisible; 
            set => SetProperty(ref _isOptionsVisible, value); 
        }

        /// <summary>
        /// IsSearchingFor depends on this, so this setter raises a change for it too.
        /// </summary>
        public bool IsCurrent 
        { 
            get => _isCurrent; 
            set 
            {
                SetProperty(ref _isCurrent, value);
                RaisePropertyChanged(nameof(IsSearchingFor));
            } 
        }

        /// <summary>
        /// Starts with every flag false except IsBusy, which is true, and uses a default image
        /// until one is assigned.
        /// </summary>
        public DisplayPrirozo(string name, Guid id, JalviFen.Enums.Products product)//Just for discovered Snoozes
        {
            Name = name;
            Id = id;
            DiscoveredLastScan = false;
            DiscoveredThisScan = false;
            IsConnecting = false;
            IsBusy = true;
            IsOptionsVisible = false;
            IsCurrent = false;
            ImgPrirozo = "TN_Cotton.png";//default
        }
    }
}
