// Stand-in for the Windows Task Scheduler COM interop (namespace TaskScheduler), which cannot be had
// on Linux/Mono. It holds only what TareaProgramadaViewModel.CrearOActualizarTareaProgramada uses.
// Registering a task writes its definition as XML to <TaskSchedulerFolder>/<path>.xml, where
// TaskSchedulerFolder is an appSetting of the running program's .config.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TaskScheduler {
    public enum _TASK_RUNLEVEL { TASK_RUNLEVEL_HIGHEST = 1 }
    public enum _TASK_COMPATIBILITY { TASK_COMPATIBILITY_V2 = 2 }
    public enum _TASK_INSTANCES_POLICY { TASK_INSTANCES_IGNORE_NEW = 2 }
    public enum _TASK_TRIGGER_TYPE2 { TASK_TRIGGER_DAILY = 2, TASK_TRIGGER_WEEKLY = 3 }
    public enum _TASK_ACTION_TYPE { TASK_ACTION_EXEC = 0 }
    public enum _TASK_CREATION { TASK_CREATE = 2, TASK_UPDATE = 4 }
    public enum _TASK_LOGON_TYPE { TASK_LOGON_NONE = 0 }

    public interface IRegistrationInfo {
        string Description { get; set; }
        string Author { get; set; }
    }

    public interface IPrincipal {
        _TASK_RUNLEVEL RunLevel { get; set; }
    }

    public interface ITaskSettings {
        bool Enabled { get; set; }
        bool Hidden { get; set; }
        _TASK_COMPATIBILITY Compatibility { get; set; }
        _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
        bool StopIfGoingOnBatteries { get; set; }
        bool DisallowStartIfOnBatteries { get; set; }
        bool AllowDemandStart { get; set; }
        int RestartCount { get; set; }
        string RestartInterval { get; set; }
        bool StartWhenAvailable { get; set; }
    }

    public interface ITrigger {
        bool Enabled { get; set; }
        string StartBoundary { get; set; }
        string ExecutionTimeLimit { get; set; }
    }

    public interface IDailyTrigger : ITrigger { }

    public interface IWeeklyTrigger : ITrigger {
        short DaysOfWeek { get; set; }
    }

    public interface ITriggerCollection {
        ITrigger Create(_TASK_TRIGGER_TYPE2 type);
    }

    public interface IExecAction {
        string Path { get; set; }
        string Arguments { get; set; }
    }

    public interface IActionCollection {
        IExecAction Create(_TASK_ACTION_TYPE type);
    }

    public interface ITaskDefinition {
        IRegistrationInfo RegistrationInfo { get; }
        IPrincipal Principal { get; }
        ITaskSettings Settings { get; }
        ITriggerCollection Triggers { get; }
        IActionCollection Actions { get; }
    }

    public interface ITaskFolder {
        void RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);
    }

    public class TaskScheduler {
        private bool connected;

        /// <summary>
        /// Connect here takes no arguments and only sets a flag, unlike the real
        /// TaskScheduler.Connect, which takes optional server, user, domain and password values and
        /// opens a connection to the Task Scheduler service.
        /// </summary>
        public void Connect() {
            connected = true;
        }

        public ITaskFolder GetFolder(string path) {
            CheckConnected();
            if (path != @"\") {
                throw new FileNotFoundException($"Task folder '{path}' does not exist; this stand-in only has the root folder (\\).");
            }
            return new RootFolder();
        }

        /// <summary>
        /// The flags argument is ignored in this stub, while the real NewTask takes a flags value
        /// that is reserved and must be 0.
        /// </summary>
        public ITaskDefinition NewTask(int flags) {
            CheckConnected();
            return new TaskDefinition();
        }

        private void CheckConnected() {
            if (!connected) {
                throw new InvalidOperationException("The Task Scheduler is not connected: call Connect() first.");
            }
        }
    }

    internal class RegistrationInfo : IRegistrationInfo {
        public string Description { get; set; }
        public string Author { get; set; }
    }

    internal class Principal : IPrincipal {
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    internal class TaskSettings : ITaskSettings {
        public bool Enabled { get; set; } = true;
        public bool Hidden { get; set; }
        public _TASK_COMPATIBILITY Compatibility { get; set; } = _TASK_COMPATIBILITY.TASK_COMPATIBILITY_V2;
        public _TASK_INSTANCES_POLICY MultipleInstances { get; set; } = _TASK_INSTANCES_POLICY.TASK_INSTANCES_IGNORE_NEW;
        public bool StopIfGoingOnBatteries { get; set; } = true;
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public bool AllowDemandStart { get; set; } = true;
        public int RestartCount { get; set; }
        public string RestartInterval { get; set; }
        public bool StartWhenAvailable { get; set; }
    }

    internal abstract class Trigger : ITrigger {
        public bool Enabled { get; set; } = true;
        public string StartBoundary { get; set; }
        public string ExecutionTimeLimit { get; set; }
        public abstract _TASK_TRIGGER_TYPE2 Type { get; }
    }

    internal class DailyTrigger : Trigger, IDailyTrigger {
        public override _TASK_TRIGGER_TYPE2 Type => _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY;
    }

    internal class WeeklyTrigger : Trigger, IWeeklyTrigger {
        public override _TASK_TRIGGER_TYPE2 Type => _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY;
        public short DaysOfWeek { get; set; }
    }

    internal class TriggerCollection : ITriggerCollection {
        public readonly List<Trigger> Items = new List<Trigger>();

        /// <summary>
        /// Only daily and weekly triggers can be created here, and any other type throws; the real
        /// trigger collection accepts the other trigger types too.
        /// </summary>
        public ITrigger Create(_TASK_TRIGGER_TYPE2 type) {
            Trigger trigger;
            switch (type) {
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY: trigger = new DailyTrigger(); break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY: trigger = new WeeklyTrigger(); break;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, "Trigger type not supported by this stand-in.");
            }
            Items.Add(trigger);
            return trigger;
        }
    }

    internal class ExecAction : IExecAction {
        public string Path { get; set; }
        public string Arguments { get; set; }
    }

    internal class ActionCollection : IActionCollection {
        public readonly List<ExecAction> Items = new List<ExecAction>();

        /// <summary>
        /// This stub's Create returns IExecAction directly, while the real IActionCollection.Create
        /// returns IAction, which callers cast to IExecAction.
        /// </summary>
        public IExecAction Create(_TASK_ACTION_TYPE type) {
            if (type != _TASK_ACTION_TYPE.TASK_ACTION_EXEC) {
                throw new ArgumentOutOfRangeException(nameof(type), type, "Action type not supported by this stand-in.");
            }
            var action = new ExecAction();
            Items.Add(action);
            return action;
        }
    }

    internal class TaskDefinition : ITaskDefinition {
        public IRegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public IPrincipal Principal { get; } = new Principal();
        public ITaskSettings Settings { get; } = new TaskSettings();
        public ITriggerCollection Triggers => TriggerItems;
        public IActionCollection Actions => ActionItems;
        public readonly TriggerCollection TriggerItems = new TriggerCollection();
        public readonly ActionCollection ActionItems = new ActionCollection();
    }

    internal class RootFolder : ITaskFolder {
        public const string FolderSetting = "TaskSchedulerFolder";

        /// <summary>
        /// The real RegisterTaskDefinition hands the definition to the Task Scheduler service and
        /// returns the registered task. This stub returns nothing, ignores userId, password and
        /// sddl, and writes logonType only into the file. It saves the definition as an XML file
        /// and does none of the service's checks on triggers or actions.
        /// </summary>
        public void RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl) {
            if (string.IsNullOrWhiteSpace(path)) {
                throw new ArgumentException("The task needs a name.", nameof(path));
            }
            var task = definition as TaskDefinition ?? throw new ArgumentException("The definition must come from TaskScheduler.NewTask.", nameof(definition));
            string folder = ConfigurationManager.AppSettings[FolderSetting];
            if (string.IsNullOrWhiteSpace(folder)) {
                throw new InvalidOperationException($"The appSetting '{FolderSetting}' (the folder where scheduled tasks are written) is missing from the program's .config.");
            }
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, path.TrimStart('\\') + ".xml");
            bool exists = File.Exists(file);
            if (exists && (flags & (int)_TASK_CREATION.TASK_UPDATE) == 0) {
                throw new InvalidOperationException($"The task '{path}' already exists and TASK_UPDATE was not given.");
            }
            if (!exists && (flags & (int)_TASK_CREATION.TASK_CREATE) == 0) {
                throw new FileNotFoundException($"The task '{path}' does not exist and TASK_CREATE was not given.");
            }
            ToXml(path, task, logonType).Save(file);
        }

        private static XDocument ToXml(string path, TaskDefinition task, _TASK_LOGON_TYPE logonType) {
            var s = task.Settings;
            return new XDocument(new XElement("Task", new XAttribute("Path", path),
                new XElement("RegistrationInfo",
                    new XElement("Description", task.RegistrationInfo.Description),
                    new XElement("Author", task.RegistrationInfo.Author)),
                new XElement("Principal",
                    new XElement("RunLevel", task.Principal.RunLevel),
                    new XElement("LogonType", logonType)),
                new XElement("Settings",
                    new XElement("Enabled", s.Enabled),
                    new XElement("Hidden", s.Hidden),
                    new XElement("Compatibility", s.Compatibility),
                    new XElement("MultipleInstances", s.MultipleInstances),
                    new XElement("StopIfGoingOnBatteries", s.StopIfGoingOnBatteries),
                    new XElement("DisallowStartIfOnBatteries", s.DisallowStartIfOnBatteries),
                    new XElement("AllowDemandStart", s.AllowDemandStart),
                    new XElement("RestartCount", s.RestartCount),
                    new XElement("RestartInterval", s.RestartInterval),
                    new XElement("StartWhenAvailable", s.StartWhenAvailable)),
                new XElement("Triggers", task.TriggerItems.Items.Select(t => new XElement("Trigger",
                    new XAttribute("Type", t.Type),
                    new XElement("Enabled", t.Enabled),
                    new XElement("StartBoundary", t.StartBoundary),
                    string.IsNullOrEmpty(t.ExecutionTimeLimit) ? null : new XElement("ExecutionTimeLimit", t.ExecutionTimeLimit),
                    t is WeeklyTrigger w ? new XElement("DaysOfWeek", w.DaysOfWeek) : null))),
                new XElement("Actions", task.ActionItems.Items.Select(a => new XElement("Exec",
                    new XElement("Path", a.Path),
                    new XElement("Arguments", a.Arguments))))));
        }
    }
}
