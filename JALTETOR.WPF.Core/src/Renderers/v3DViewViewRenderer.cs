/*
 * Hosts a v3DViewWrapperWpf as the native control for a v3DView element. The element raises events
 * to show points, set the camera position and set visibility, and the renderer passes each one to
 * the wrapper's underlying control. Clicks on that control go back to the element's
 * ViewerMouseClick. One lock guards element changes, disposal and the position and visibility
 * handlers. A disposed flag makes disposal run once and stops later element changes from
 * subscribing.
 */
using JALTETOR.Controls.v3DView;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.ViewModels;
using JALTETOR.WPF.Core.v3DViewWpf;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;

namespace JALTETOR.WPF.Core.Renderers
{
    public class v3DViewViewRenderer : ViewRenderer<v3DView, v3DViewWrapperWpf>
    {
        private v3DViewWrapperWpf _v3DViewWpf;
        /// <summary>
        /// The element currently subscribed to, which Dispose unhooks and also disposes.
        /// </summary>
        private v3DView? _currentView;

        private bool _disposed = false;

        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                // Makes repeated Dispose calls do nothing after the first.
                if (_disposed) return;
                _disposed = true;
                if (_currentView is not null)
                {
                    _currentView.ShowPointV3DViewWpf -= _v3DViewWpf_ShowPointV3DViewWpf;
                    _currentView.SetPositionWpf -= _v3DViewWpf_SetPositionWpf;
                    _currentView.SetVisibleWpf -= _v3DViewWpf_SetVisibleWpf;
                    _currentView.Dispose();
                    _currentView = null;
                }

                if (_v3DViewWpf != null)
                    _v3DViewWpf.UnderlyingControl.MouseClicked -= v3DViewWpf_MouseClicked;
                _v3DViewWpf?.Dispose();
                _v3DViewWpf = null;
                base.Dispose(disposing);
            }
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.WPF.ElementChangedEventArgs<v3DView> e)
        {
            lock (_lock)
            {
                base.OnElementChanged(e);
                // Checked after the base call, so a disposed renderer still lets the base run but
                // gains no subscriptions.
                if (_disposed) return;
                //unsubscribe from previously created element if any
                if (e.OldElement != null)
                {
                    e.OldElement.ShowPointV3DViewWpf -= _v3DViewWpf_ShowPointV3DViewWpf;
                    e.OldElement.SetPositionWpf -= _v3DViewWpf_SetPositionWpf;
                    e.OldElement.SetVisibleWpf -= _v3DViewWpf_SetVisibleWpf;
                }

                _currentView = e.NewElement;
                if (e.NewElement != null)
                {
                    //setup native control
                    if (Control == null)
                    {
                        // The wrapper is created and its click handler attached once, then reused
                        // on later element changes.
                        if (_v3DViewWpf == null)
                        {
                            _v3DViewWpf = new v3DViewWrapperWpf();
                            _v3DViewWpf.UnderlyingControl.MouseClicked += v3DViewWpf_MouseClicked;
                        }

                        SetNativeControl(_v3DViewWpf);
                    }

                    // The old element was unhooked above, so switching elements never forwards the
                    // same event twice.
                    e.NewElement.ShowPointV3DViewWpf += _v3DViewWpf_ShowPointV3DViewWpf;
                    e.NewElement.SetPositionWpf += _v3DViewWpf_SetPositionWpf;
                    e.NewElement.SetVisibleWpf += _v3DViewWpf_SetVisibleWpf;
                }
            }
        }

        private void v3DViewWpf_MouseClicked()
        {
            _currentView?.ViewerMouseClick();
        }

        private void _v3DViewWpf_SetVisibleWpf(bool vis)
        {
            lock (_lock)
                _v3DViewWpf?.UnderlyingControl.SetVisible(vis);
        }

        private void _v3DViewWpf_SetPositionWpf(e3DCameraPosition pos)
        {
            lock (_lock)
                _v3DViewWpf?.UnderlyingControl.SetPosition(pos);
        }

        private void _v3DViewWpf_ShowPointV3DViewWpf(DoubleBuffer3D data, float rangeMin, float rangeMax,
            ColorFormatId colorFormat)
        {
            _v3DViewWpf?.UnderlyingControl?.ShowPoints(data, rangeMin, rangeMax, colorFormat);
        }

        /// <summary>
        /// Shared by Dispose, OnElementChanged and the position and visibility handlers.
        /// </summary>
        readonly object _lock = new object();
    }
}
