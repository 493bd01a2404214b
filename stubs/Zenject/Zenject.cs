// Replacement for Zenject, written from the launcher's callers: [Inject] fields, bindings made single
// on first use, constructor arguments, MonoInstaller, and the scene context that a Zenject scene holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InjectAttribute : Attribute { }

    public interface IInitializable
    {
        void Initialize();
    }

    public class ConcreteBinder
    {
        internal readonly List<Type> Contracts = new List<Type>();
        internal Type Concrete;
        internal object Instance;
        internal object[] Arguments = new object[0];

        public ConcreteBinder To<TConcrete>()
        {
            Concrete = typeof(TConcrete);
            return this;
        }

        /// <summary>
        /// AsSingle does nothing in this stub, because Instantiate keeps the first instance of
        /// every binding. Zenject, by contrast, makes a new instance on each resolve unless the
        /// binding is made single.
        /// </summary>
        public ConcreteBinder AsSingle() => this;

        public ConcreteBinder WithArguments(params object[] arguments)
        {
            Arguments = arguments;
            return this;
        }
    }

    public class DiContainer
    {
        private readonly List<ConcreteBinder> _bindings = new List<ConcreteBinder>();

        /// <summary>Every instance the container made or was given, in the order they were made.</summary>
        internal readonly List<object> Made = new List<object>();

        public ConcreteBinder Bind<TContract>() => Add(typeof(TContract), typeof(TContract));

        public ConcreteBinder BindInstance<TContract>(TContract instance)
        {
            var binder = Add(typeof(TContract), typeof(TContract));
            binder.Instance = instance;
            return binder;
        }

        public ConcreteBinder BindInterfacesAndSelfTo<T>()
        {
            var binder = Add(typeof(T), typeof(T));
            binder.Contracts.AddRange(typeof(T).GetInterfaces());
            return binder;
        }

        private ConcreteBinder Add(Type contract, Type concrete)
        {
            var binder = new ConcreteBinder { Concrete = concrete };
            binder.Contracts.Add(contract);
            _bindings.Add(binder);
            return binder;
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contract)
        {
            // Where several bindings match, this stub takes the first one added, unlike Zenject,
            // which throws when a single resolve finds more than one match.
            var binder = _bindings.FirstOrDefault(b => b.Contracts.Contains(contract))
                ?? throw new InvalidOperationException($"Unable to resolve '{contract}': nothing is bound to it.");
            return Instantiate(binder);
        }

        public List<T> ResolveAll<T>() =>
            _bindings.Where(b => b.Contracts.Contains(typeof(T))).Select(b => (T)Instantiate(b)).ToList();

        private object Instantiate(ConcreteBinder binder)
        {
            if (binder.Instance != null)
                return binder.Instance;
            var constructor = binder.Concrete.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters()
                .Select(p => binder.Arguments.FirstOrDefault(p.ParameterType.IsInstanceOfType) ?? Resolve(p.ParameterType))
                .ToArray();
            binder.Instance = constructor.Invoke(arguments);
            Made.Add(binder.Instance);
            Inject(binder.Instance);
            return binder.Instance;
        }

        /// <summary>Fills the [Inject] fields of the object, its base classes' private ones too.</summary>
        public void Inject(object target)
        {
            // Only fields are filled here, while Zenject also injects [Inject] properties and
            // methods.
            for (var type = target.GetType(); type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.IsDefined(typeof(InjectAttribute)))
                        field.SetValue(target, Resolve(field.FieldType));
        }
    }

    public abstract class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container { get; private set; }

        internal void Install(DiContainer container)
        {
            Container = container;
            InstallBindings();
        }

        public abstract void InstallBindings();
    }

    /// <summary>
    /// The scene's context: on Awake it runs its installers and injects the scene's MonoBehaviours, on
    /// Start it initializes every IInitializable, and at teardown it disposes what it made.
    /// </summary>
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> MonoInstallers = new List<MonoInstaller>();
        public DiContainer Container { get; } = new DiContainer();

        private void Awake()
        {
            foreach (var installer in MonoInstallers)
                installer.Install(Container);
            foreach (var behaviour in FindObjectsOfType<MonoBehaviour>(true))
                Container.Inject(behaviour);
        }

        private void Start()
        {
            foreach (var initializable in Container.ResolveAll<IInitializable>())
                initializable.Initialize();
        }

        private void OnDestroy()
        {
            foreach (var disposable in Container.Made.OfType<IDisposable>().Reverse())
                disposable.Dispose();
        }
    }
}
