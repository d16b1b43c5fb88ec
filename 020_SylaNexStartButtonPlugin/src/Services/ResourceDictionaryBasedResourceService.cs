/*
 * Adapts a WPF ResourceDictionary to IWPFResourceService by passing Contains and Add straight to
 * the wrapped dictionary.
 */
using System;
using System.Linq;

namespace SylaNex.StartButtonPlugin.Services
{
    public class ResourceDictionaryBasedResourceService : IWPFResourceService
    {
        /// <summary>
        /// Held by reference, so resources added here land in the dictionary given to the
        /// constructor.
        /// </summary>
        private System.Windows.ResourceDictionary _resourceDictionary;

        /// <summary>
        /// Initializes a new ResourceDictionaryBasedResourceService wrapping the given resource dictionary.
        /// </summary>
        /// <param name="resourceDictionary"></param>
        public ResourceDictionaryBasedResourceService(System.Windows.ResourceDictionary resourceDictionary)
        {
            _resourceDictionary = resourceDictionary;
        }

        public void Add(object key, object value)
        {
            // Nothing here checks for duplicates, so a repeated key is handled however the
            // dictionary handles it.
            _resourceDictionary.Add(key, value);
        }

        public bool Contains(object key)
        {
            return _resourceDictionary.Contains(key);
        }


    }
}
