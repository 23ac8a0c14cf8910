// Stand-in for MEFedMVVM, which no registry serves. NetTerminal Plus uses only the attribute that
// exports a view model under a name; it is an attribute that keeps that name.
using System;

namespace MEFedMVVM.ViewModelLocator
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ExportViewModelAttribute : Attribute
    {
        public ExportViewModelAttribute(string viewModelName)
        {
            ViewModelName = viewModelName;
        }

        public string ViewModelName { get; private set; }
    }
}
