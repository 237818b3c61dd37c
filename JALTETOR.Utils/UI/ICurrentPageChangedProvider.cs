using System;

namespace JALTETOR.Utils.UI
{
    public interface ICurrentPageChangedProvider
    {
        /// <summary>Raised after the current content page has changed.</summary>
        event Action CurrentContentPageChanged;
    }
}
