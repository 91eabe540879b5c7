/*
 * Adapts a Unity container to the program's DIContainer abstraction by forwarding resolution and
 * registration to it.
 */
using System;
using Lantevan.Lss.Logic;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Lss.Logic.Implementation
{
	public sealed class UnityDIContainer : DIContainer
	{
		private readonly IUnityContainer container;

		public UnityDIContainer(IUnityContainer container)
		{
			this.container = container;
		}

		public override T Resolve<T>()
		{
			return container.Resolve<T>();
		}

		public override void RegisterInstance(Type type, object instance, InstanceLifeTime lifeTime)
		{
			// The instance is registered without a name under a container-controlled lifetime
			// manager, so each Resolve of that type returns this same object.
			container.RegisterInstance(type, null, instance, new ContainerControlledLifetimeManager());
		}

		public void Register<TFrom, TTo>() where TTo : TFrom
		{
			container.RegisterType<TFrom, TTo>();
		}

		public void Register<T1>(Type from, Type to, T1 argument1)
		{
			// The injected value fixes the constructor argument of type T1; Unity picks the
			// constructor of the target type whose parameters match these types.
			container.RegisterType(from, to, new InjectionConstructor(new InjectionParameter(typeof(T1), argument1)));
		}

		public void Register<T1, T2, T3>(Type from, Type to, T1 argument1, T2 argument2, T3 argument3)
		{
			// Works like the one-argument form with three fixed values, given in the constructor's
			// parameter order.
			container.RegisterType(from, to, new InjectionConstructor(
				new InjectionParameter(typeof(T1), argument1),
				new InjectionParameter(typeof(T2), argument2),
				new InjectionParameter(typeof(T3), argument3)));
		}
	}
}
