/*
 * Minimal container contract: resolve a service by type, and register ready-made instances, whose
 * only lifetime is singleton.
 */
using System;

namespace Lantevan.Lss.Logic
{
	public enum InstanceLifeTime
	{
		Singleton
	}

	public abstract class DIContainer
	{
		public abstract T Resolve<T>();

		public abstract void RegisterInstance(Type type, object instance, InstanceLifeTime lifeTime);
	}
}
