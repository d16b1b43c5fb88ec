/*
 * Init and ShowRendererTools have empty bodies, and contextMenuIntegration keeps its default
 * false.
 */
using System;

namespace DentalProcessorControls.Utility
{
    public static class RendererToolsIntegration
    {
        public static readonly bool contextMenuIntegration;

        public static void Init()
        {
        }

        public static void ShowRendererTools(object sender, EventArgs e)
        {
        }
    }
}
