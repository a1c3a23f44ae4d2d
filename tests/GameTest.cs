// Shared set-up: the game keeps static state, so tests run one at a time, each from a fresh start.
using System;
using System.Linq;
using System.Reflection;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public abstract class GameTest
    {
        protected AirConsole platform => GameHost.platform;
        protected JToken State => platform.GetCustomDeviceState();
        protected string Scene => SceneManager.GetActiveScene().name;

        protected GameTest()
        {
            ResetStatics();
            GameHost.Start();
            UnityEngine.Random.InitState(1);
            Debug.exceptionCount = 0;
        }

        static System.Collections.Generic.List<(FieldInfo field, object value)> firstValues;

        /// <summary>Static fields back to their values before the first test; collections start empty.</summary>
        static void ResetStatics()
        {
            if (firstValues == null)
                firstValues = typeof(GameLogic).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition)
                    .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToList();
            foreach (var (field, value) in firstValues)
                field.SetValue(null, value is System.Collections.ICollection ? Activator.CreateInstance(value.GetType()) : value);
        }

        protected static void Wait(float seconds) => EngineHost.Run(seconds);

        protected void Say(int device, string json)
        {
            platform.HostMessage(device, json);
            EngineHost.Frame();
        }

        protected void Connect(params string[] names)
        {
            for (int i = 0; i < names.Length; i++) { platform.HostConnect(i + 1, names[i]); EngineHost.Frame(); }
        }

        /// <summary>From the title screen to the overview, as the master phone does it.</summary>
        protected void ToOverview(params string[] names)
        {
            Connect(names);
            Wait(1);
            Say(1, "{\"action\":\"continue\"}");
            Wait(6);
        }

        protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    }
}
