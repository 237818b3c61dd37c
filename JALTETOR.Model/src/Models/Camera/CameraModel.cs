/*
 * Keeps a bounded cache of received VSX dynamic containers and turns their contents into the model
 * classes on request. Each public getter takes an index, where the default -1 means the most
 * recently enqueued container, fetches that container from the cache and converts it through the
 * DynamicContainerExtension methods. A null container gives null, or false for HasImage.
 * AddContainer feeds the cache, and GetContainer hands out clones of the cached entries. Changing
 * ContainerSize disposes the current cache and starts a fresh one.
 */
using LORVINOR.Foundation.Communication.Vsx.Data;
using LORVINOR.Foundation.Communication.Vsx.Message;
using System;

namespace JALTETOR.Model.Models.Camera
{
    public class CameraModel
    {
        /// <summary>
        /// Shared by every getter. It is replaced, not resized, when ContainerSize is set.
        /// </summary>
        private ContainerCache<IVsxDynamicContainer> _containerCache;

        public int NumberOfContainers { get => _containerCache.CurrentSize; }

        /// <summary>
        /// Setting a size discards the current cache entirely, so containers enqueued before the
        /// change can no longer be reached through this model.
        /// </summary>
        public int ContainerSize { get => _containerCache.MaxSize; set { _containerCache.Dispose(); _containerCache = new ContainerCache<IVsxDynamicContainer>(value); } }

        public CameraModel()
        {
            // Default capacity is 10 containers.
            _containerCache = new ContainerCache<IVsxDynamicContainer>(10);
        }

        /// <summary>
        /// Index -1 is the sentinel for the latest container; any other value, including other
        /// negatives, goes straight to GetElementAt.
        /// </summary>
        public DisparityDescriptor GetDisparityDescriptor(int index = -1)
        {
            if (index != -1)
            {
                IVsxDynamicContainer container = _containerCache.GetElementAt(index);
                // The null-conditional call yields null when the cache returns no container at
                // that index.
                return container?.GetDisparityDescriptor();
            }

            IVsxDynamicContainer latestElement = _containerCache.GetLastElement();
            return latestElement?.GetDisparityDescriptor();
        }

        public Transformation GetTransformation(int index = -1)
        {
            if (index != -1)
            {
                IVsxDynamicContainer container = _containerCache.GetElementAt(index);
                return container?.GetTransformation();
            }

            IVsxDynamicContainer latestElement = _containerCache.GetLastElement();
            return latestElement?.GetTransformation();
        }

        public Image GetImage(DataTagNames imageTag, int index = -1)
        {
            if (index != -1)
            {
                IVsxDynamicContainer container = _containerCache.GetElementAt(index);
                return container?.GetImage(imageTag);
            }

            IVsxDynamicContainer latestElement = _containerCache.GetLastElement();
            return latestElement?.GetImage(imageTag);
        }

        public CaptureInformation GetCaptureInformation(int index = -1)
        {
            if (index != -1)
            {
                IVsxDynamicContainer container = _containerCache.GetElementAt(index);
                return container?.GetCaptureInformation();
            }

            IVsxDynamicContainer latestElement = _containerCache.GetLastElement();
            return latestElement?.GetCaptureInformation();
        }

        /// <summary>
        /// The fileType is passed through unchanged; the extension method rejects tags other than
        /// Bootloader, Linux and Application.
        /// </summary>
        public DeviceFile GetDeviceFile(DataTagNames fileType, int index = -1)
        {
            if (index != -1)
            {
                IVsxDynamicContainer container = _containerCache.GetElementAt(index);
                return container?.GetDeviceFile(fileType);
            }
            IVsxDynamicContainer latestElement = _containerCache.GetLastElement();
            return latestElement?.GetDeviceFile(fileType);
        }

        public bool HasImage(DataTagNames imageTag, int index = -1)
        {
            if (index != -1)
            {
                IVsxDynamicContainer container = _containerCache.GetElementAt(index);
                // The ?? false makes a missing container read as having no image, so callers never
                // get a nullable result.
                return container?.HasImage(imageTag) ?? false;
            }

            IVsxDynamicContainer latestElement = _containerCache.GetLastElement();
            return latestElement?.HasImage(imageTag) ?? false;
        }


        /// <summary>
        /// This is the only path in this class that adds data to the cache.
        /// </summary>
        internal void AddContainer(IVsxDynamicContainer newContainer)
        {
            _containerCache.Enqueue(newContainer);
        }

        internal IVsxDynamicContainer GetContainer(int index = -1)
        {
            // The cached container must implement ICloneable or the cast throws. Callers receive
            // the Clone result rather than the cached instance, and the as-cast gives null if the
            // clone is not an IVsxDynamicContainer.
            if (index == -1) return _containerCache.GetLastElement() != null
                                        ? ((ICloneable)_containerCache.GetLastElement()).Clone() as IVsxDynamicContainer
                                        : null;

            return _containerCache.GetElementAt(index) != null
                                        ? ((ICloneable)_containerCache.GetElementAt(index)).Clone() as IVsxDynamicContainer
                                        : null;

        }
    }
}
