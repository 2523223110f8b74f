/*
 * Holds one army task: its kind, a time proportion, persistence and done/delete flags, and an
 * optional target object, plus static lookups between task kinds and display labels.
 */
using UnityEngine;
using System.Collections.Generic;

public class FenvizoArmyTask {
    public enum TaskType { 
        Travel
        , Rest
        , GainIntel
        , Training
        , Stealth
        , Hiring
        , Reorganizing
    };

    public TaskType taskType = TaskType.Travel;
    public float proportionTime = 0;
    public bool isPersistentTask = false;
    public bool done = false;
    public bool delete = false;
    public GameObject taskTarget = null;

    public static Dictionary<TaskType, string> TaskName = new Dictionary<TaskType, string>() {
        {TaskType.Travel, "Travel"}
        ,{TaskType.Rest, "Rest"}
        ,{TaskType.GainIntel, "Patrol / Gain Intel"}
        ,{TaskType.Training, "Training"}
        ,{TaskType.Stealth, "Stealth"}
        ,{TaskType.Hiring, "Hiring"}
        ,{TaskType.Reorganizing, "Reorganizing"}
    };
    public static Dictionary<string, TaskType> NameToType;

    /// <summary>
    /// Builds the reverse lookup from TaskName once per type; labels must stay unique, or a later
    /// kind overwrites an earlier one under the same label.
    /// </summary>
    static FenvizoArmyTask() {
        NameToType = new Dictionary<string, TaskType>();
        foreach (TaskType t in TaskName.Keys)
            NameToType[TaskName[t]] = t;
    }
}
