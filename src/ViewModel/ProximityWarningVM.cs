/*
 * Holds the proximity warning settings: a color, minimum and maximum distances, and an on/off
 * flag. Each setting is bound to a settings key with a default value through its attribute. Color
 * exposes the Vector3 as a hex string for the view, and setting Active raises ActiveChanged for
 * listeners.
 */
using System;

using Prism.Mvvm;
using Sylano.VSN.Infra.ClassExtensions;
using Sylano.VSN.Infra.Service;
using Sylano.Math3D;

namespace Sylano.VSN.Cave.ViewModel
{
    internal class ProximityWarningVM : BindableBase
    {
        [SettingsVector3Property("color", 0f, 0.3f, 1f)]
        public Vector3 ColorValue { get; set; }

        //------
        private float _minDistance;
        [SettingsFloatProperty("minDistance", 0.55f)]
        public float MinDistance
        {
            get { return _minDistance; }
            set { this.SetProperty(ref _minDistance, value, "MinDistance"); }
        }

        //-------
        private float _maxDistance;
        [SettingsFloatProperty("maxDistance", 0.15f)]
        public float MaxDistance
        {
            get { return _maxDistance; }
            set { this.SetProperty(ref _maxDistance, value, "MaxDistance"); }
        }

        //------
        private bool _active;
        [SettingsBoolProperty("active", true)]
        public bool Active
        {
            get { return _active; }
            set
            {
                // ActiveChanged is raised on every set, even when SetProperty finds the value
                // unchanged.
                this.SetProperty(ref _active, value, "Active");
                ActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        // computed properties
        //-------
        public string Color
        {
            // Neither Color nor ColorValue raises a change notification.
            get { return ColorValue.ToHexStringColor(); }
            set { ColorValue = value.FromHexStringColor(); }
        }

        // Events
        public event EventHandler ActiveChanged;
    }
}
