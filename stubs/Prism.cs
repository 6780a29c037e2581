// Stand-in for the few Prism types that the module calls (Prism is not served). The container
// itself is the host's: UnityContainerExtension hands on to the served Unity package.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Unity;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets the field and raises PropertyChanged, only when the value changes.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// This stub accepts a null action; Prism's DelegateCommand throws ArgumentNullException
        /// for it.
        /// </summary>
        public DelegateCommand(Action execute) : this(execute, () => true) { }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute();

        public void Execute(object parameter) => _execute();

        /// <summary>
        /// Raises CanExecuteChanged whenever the object that the lambda reads raises PropertyChanged
        /// for that property.
        /// </summary>
        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            // Prism's ObservesProperty follows each property in a chain and re-subscribes when an
            // object in it is replaced, and it throws if the same property is observed twice; this
            // stub works out the owner once, watches only the last member and has no such check.
            var member = (MemberExpression)propertyExpression.Body;
            var owner = Expression.Lambda<Func<object>>(Expression.Convert(member.Expression, typeof(object))).Compile()();
            if (owner is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == member.Member.Name)
                        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                };
            return this;
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterInstance<T>(T instance);
        void RegisterSingleton(Type from, Type to, string name);
    }

    public interface IContainerProvider
    {
        T Resolve<T>();
        T Resolve<T>(string name);
    }
}

namespace Prism.Modularity
{
    using Prism.Ioc;

    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }
}

namespace Prism.Unity
{
    using Prism.Ioc;

    /// <summary>The host's container, on a Unity container.</summary>
    public class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        private readonly IUnityContainer _container = new UnityContainer();

        public void RegisterInstance<T>(T instance) => _container.RegisterInstance(instance);

        public void RegisterSingleton(Type from, Type to, string name) => _container.RegisterSingleton(from, to, name);

        public T Resolve<T>() => _container.Resolve<T>();

        public T Resolve<T>(string name) => _container.Resolve<T>(name);
    }
}
