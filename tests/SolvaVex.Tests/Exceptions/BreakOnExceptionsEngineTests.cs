using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Services.Exceptions;
using EnvDTE;
using EnvDTE90;
using Xunit;

namespace SolvaVex.Tests.Exceptions
{
    public class BreakOnExceptionsEngineTests
    {
        private class Setting : ExceptionSetting
        {
            public Setting(string name, bool breakWhenThrown)
            {
                Name = name;
                BreakWhenThrown = breakWhenThrown;
            }

            public string Name { get; }
            public bool BreakWhenThrown { get; set; }
            public DTE DTE => null;
            public ExceptionSettings Collection => null;
            public string Type => "";
            public bool UserDefined => false;
            public uint Code => 0;
            public bool BreakWhenUserUnhandled { get; set; }
            public EnvDTE.Debugger Parent => null;
        }

        private class Group : ExceptionSettings
        {
            public readonly List<Setting> Settings = new List<Setting>();
            public ExceptionSetting Item(object index) => Settings.First(s => s.Name == (string)index);
            public IEnumerator GetEnumerator() => Settings.GetEnumerator();
            public ExceptionSetting NewException(string name, uint code) => null;
            public ExceptionSetting ItemFromCode(uint code) => null;
            public void RemoveByCode(uint code) { }
            public bool SupportsExceptionCodes => false;
            public void Remove(object index) { }
            public void RemoveAll() { }
            public void SetBreakWhenThrown(bool breakWhenThrown, ExceptionSetting exceptionSetting) => ((Setting)exceptionSetting).BreakWhenThrown = breakWhenThrown;
            public void SetBreakWhenUserUnhandled(bool breakWhenUserUnhandled, ExceptionSetting exceptionSetting) { }
            public DTE DTE => null;
            public EnvDTE.Debugger Parent => null;
            public int Count => Settings.Count;
            public string Name => BreakOnExceptionsEngine.ClrExceptionsGroup;
        }

        [Fact]
        public void ToggleBreaksOnAllExceptionsThenOnNoneAndTellsEachChange()
        {
            var group = new Group();
            group.Settings.Add(new Setting("System.ArgumentException", true));
            group.Settings.Add(new Setting("System.IO.IOException", false));
            var engine = new BreakOnExceptionsEngine(new ExceptionBreakManager(() => group));
            var states = new List<ExceptionBreakState>();
            engine.BreakManager.CurrentStateChanged += (s, e) => states.Add(engine.BreakManager.CurrentState);

            engine.ToggleExceptions();
            Assert.True(group.Settings.All(s => s.BreakWhenThrown));

            engine.ToggleExceptions();
            Assert.True(group.Settings.All(s => !s.BreakWhenThrown));

            Assert.Equal(new List<ExceptionBreakState> { ExceptionBreakState.SomeEnabled, ExceptionBreakState.AllEnabled, ExceptionBreakState.AllDisabled }, states);
        }
    }
}
