// Stand-in for the Cinch MVVM framework, which no registry serves. Only the members that NetTerminal
// Plus uses, doing the plain work: a view model base with change notification, a command over two
// delegates, dialog and message-box services over WPF windows, and a mediator that delivers a
// message to the methods that its registered colleagues mark as sinks for that message. A view
// model shown as a dialog closes it through CloseActivePopUpCommand.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Cinch
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected ViewModelBase()
        {
            CloseActivePopUpCommand = new SimpleCommand<object, bool?>(result => CloseRequest?.Invoke(this, new CloseRequestEventArgs(result)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Asks the window that shows this view model as a dialog to close with a result.</summary>
        public event EventHandler<CloseRequestEventArgs> CloseRequest;

        /// <summary>Closes the dialog of this view model with the command's parameter as its result.</summary>
        public SimpleCommand<object, bool?> CloseActivePopUpCommand { get; private set; }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class CloseRequestEventArgs : EventArgs
    {
        public CloseRequestEventArgs(bool? result)
        {
            Result = result;
        }

        public bool? Result { get; private set; }
    }

    /// <summary>A command: T1 is the parameter of CanExecute, T2 the parameter of Execute.</summary>
    public class SimpleCommand<T1, T2> : ICommand
    {
        private readonly Func<T1, bool> canExecuteMethod;
        private readonly Action<T2> executeMethod;

        public SimpleCommand(Action<T2> executeMethod)
            : this(parameter => true, executeMethod)
        {
        }

        public SimpleCommand(Func<T1, bool> canExecuteMethod, Action<T2> executeMethod)
        {
            this.canExecuteMethod = canExecuteMethod;
            this.executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecuteMethod(parameter is T1 ? (T1)parameter : default(T1));
        }

        public void Execute(object parameter)
        {
            executeMethod(parameter is T2 ? (T2)parameter : Convert<T2>(parameter));
        }

        /// <summary>A text parameter from XAML, such as "True", is converted to the parameter type.</summary>
        private static T Convert<T>(object parameter)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (parameter is string text && typeof(IConvertible).IsAssignableFrom(type))
            {
                return (T)System.Convert.ChangeType(text, type);
            }
            return default(T);
        }
    }

    /// <summary>What an event that was bound to a command carried.</summary>
    public class EventToCommandArgs
    {
        public EventToCommandArgs(object sender, ICommand command, object commandParameter, EventArgs eventArgs)
        {
            Sender = sender;
            Command = command;
            CommandParameter = commandParameter;
            EventArgs = eventArgs;
        }

        public object Sender { get; private set; }
        public ICommand Command { get; private set; }
        public object CommandParameter { get; private set; }
        public EventArgs EventArgs { get; private set; }
    }

    public interface IUIVisualizerService
    {
        void Register(string key, Type windowType);
        bool Unregister(string key);
        bool? ShowDialog(string key, object state);
    }

    /// <summary>Shows registered window types as modal dialogs, with the state as their DataContext.</summary>
    public class WPFUIVisualizerService : IUIVisualizerService
    {
        private static readonly Dictionary<string, Type> windows = new Dictionary<string, Type>();

        public void Register(string key, Type windowType)
        {
            lock (windows) windows[key] = windowType;
        }

        public bool Unregister(string key)
        {
            lock (windows) return windows.Remove(key);
        }

        public bool? ShowDialog(string key, object state)
        {
            Type type;
            lock (windows)
            {
                if (!windows.TryGetValue(key, out type)) throw new ArgumentException("No window is registered as " + key);
            }
            Window window = (Window)Activator.CreateInstance(type);
            window.DataContext = state;
            if (state is ViewModelBase viewModel)
            {
                viewModel.CloseRequest += (sender, e) => window.DialogResult = e.Result;
            }
            if (Application.Current != null && Application.Current.MainWindow != window)
            {
                window.Owner = Application.Current.MainWindow;
            }
            return window.ShowDialog();
        }
    }

    public enum CustomDialogIcons { None, Information, Question, Exclamation, Stop, Warning }

    public enum CustomDialogResults { None, OK, Cancel, Yes, No }

    public interface IMessageBoxService
    {
        CustomDialogResults ShowYesNo(string message, CustomDialogIcons icon);
    }

    public class WPFMessageBoxService : IMessageBoxService
    {
        public CustomDialogResults ShowYesNo(string message, CustomDialogIcons icon)
        {
            MessageBoxImage image = MessageBoxImage.None;
            switch (icon)
            {
                case CustomDialogIcons.Information: image = MessageBoxImage.Information; break;
                case CustomDialogIcons.Question: image = MessageBoxImage.Question; break;
                case CustomDialogIcons.Exclamation: image = MessageBoxImage.Exclamation; break;
                case CustomDialogIcons.Stop: image = MessageBoxImage.Stop; break;
                case CustomDialogIcons.Warning: image = MessageBoxImage.Warning; break;
            }
            string caption = Application.Current?.MainWindow?.Title ?? string.Empty;
            return MessageBox.Show(message, caption, MessageBoxButton.YesNo, image) == MessageBoxResult.Yes ? CustomDialogResults.Yes : CustomDialogResults.No;
        }
    }

    /// <summary>Marks a method with one parameter as the receiver of a mediator message.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class MediatorMessageSinkAttribute : Attribute
    {
        public MediatorMessageSinkAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>Delivers messages to the sink methods of registered colleagues, which it holds weakly.</summary>
    public class Mediator
    {
        private static readonly Mediator instance = new Mediator();
        private readonly List<WeakReference> colleagues = new List<WeakReference>();

        public static Mediator Instance
        {
            get { return instance; }
        }

        public void Register(object colleague)
        {
            lock (colleagues) colleagues.Add(new WeakReference(colleague));
        }

        public bool NotifyColleagues<T>(string message, T parameter)
        {
            object[] targets;
            lock (colleagues)
            {
                colleagues.RemoveAll(c => !c.IsAlive);
                targets = colleagues.Select(c => c.Target).Where(t => t != null).ToArray();
            }
            bool delivered = false;
            foreach (object target in targets)
            {
                foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    bool sink = method.GetCustomAttributes(typeof(MediatorMessageSinkAttribute), true)
                        .Cast<MediatorMessageSinkAttribute>().Any(a => a.Message == message);
                    if (sink && parameters.Length == 1 && (parameter == null || parameters[0].ParameterType.IsInstanceOfType(parameter)))
                    {
                        method.Invoke(target, new object[] { parameter });
                        delivered = true;
                    }
                }
            }
            return delivered;
        }
    }
}
