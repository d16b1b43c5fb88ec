/*
 * Provides a disposable scope token that raises a shared counter when constructed and lowers it on
 * Dispose, so using-blocks can nest and the count shows how many are open.
 */
using System;
using System.Runtime.Versioning;
using System.Windows;

using Microsoft.Extensions.DependencyInjection;
using DentalData.Config;

using DentalHelperLib;
using DentalServices.Logging.Abstractions;
using static DentalServices.Logging.CommonLogCategories;

namespace DentalProcessorControls
{
    public partial class ToothCutView : DentalData.ToothCutViewController
    {
        private class IgnoreAutoRotationLock : IDisposable
        {
            /// <summary>
            /// Static, so all instances share one count; a nonzero value means some token has not
            /// yet been disposed.
            /// </summary>
            public static int counter = 0;
            public IgnoreAutoRotationLock()
            {
                counter++;
            }
            public void Dispose()
            {
                counter--;
            }
        }
    }
}
