/*
 * Defines a settings store of named collections holding keyed values, with generic and Type-based
 * getters and setters. Each getter takes either a default value or a generator for one, and
 * OnPropertyChanged exposes changes as an observable stream.
 */
using System;

namespace SolvaVex.Infrastructure.Settings
{
    public interface ISettingsStoreAdapter
    {
        bool CollectionExists(string collection);
        void CreateCollection(string collection);
        void DeleteCollection(string collection);

        bool KeyExists(string collection, string key);
        void DeleteKey(string collection, string key);

        void SetValue<T>(string collection, string key, T value);
        void SetValue(Type type, string collection, string key, object value);

        T GetValue<T>(string collection, string key, T defaultValue = default);
        T GetValue<T>(string collection, string key, Func<T> defaultValueGenerator);

        object GetValue(Type type, string collection, string key, object defaultValue);
        object GetValue(Type type, string collection, string key, Func<object> defaultValueGenerator);

        IObservable<SettingsStorePropertyChanged> OnPropertyChanged { get; }
    }
}
