/*
 * Resolves services by interface: instances registered here win, otherwise Xamarin.Forms
 * DependencyService supplies them, except in unit tests where unregistered types yield null.
 */
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Dependencies
{
	public static class DependencyFactory
	{
		private static readonly Dictionary<Type, Object> _dependencies = new Dictionary<Type, Object>();

		//Only registered dependencies will get send in unit tests!
		public static T GetDependency<T>() where T : class
		{
			var dependencyType = typeof(T);

			if (_dependencies.ContainsKey(dependencyType))
				return _dependencies[dependencyType] as T;

			if (General.ExecutionContext != General.ExecutionContextType.UnitTest)
			{
				return DependencyService.Get<T>();
			}
			return null;
		}

		/// <summary>
		/// Only interfaces are accepted and each instance must implement its type; a null instance
		/// throws at GetType, and Dictionary.Add throws ArgumentException if the type is already
		/// registered.
		/// </summary>
		public static void RegisterDependency(Type type, object dependencyInstance)
		{
			if (!type.IsInterface)
				throw new InvalidOperationException("Given type is not an interface");

			if (!type.IsAssignableFrom(dependencyInstance.GetType()))
				throw new InvalidOperationException("Given dependencyInstance is not of given type");

			_dependencies.Add(type, dependencyInstance);
		}

		/// <summary>
		/// Empties the registry, after which a type can be registered again.
		/// </summary>
		public static void ClearRegisteredDependencies()
		{
			_dependencies.Clear();
		}
	}
}
