/*
 * Binds Lua functions to uGUI EventTrigger events on this GameObject, one function per event type.
 * Adding a handler creates an EventTrigger entry whose listener calls OnTrigger. OnTrigger
 * throttles PointerDown and then calls the Lua function with the event data and this GameObject.
 * Removing a handler, or destroying the object, removes the listeners and disposes the Lua
 * function.
 */
using System.Collections.Generic;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using UnityEngine.EventSystems;
/// <summary>
/// 用于加再某个UI上，监察Ugui事件，进行Lua回调
/// </summary>
[RequireComponent(typeof(UnityEngine.EventSystems.EventTrigger))]
public class EventTriggerBehaviour : MonoBehaviour {
    private struct TriggerFunction {
        public EventTriggerType eventID;
        public EventTrigger.Entry eventEntry;
        public LuaFunction luaf;
    }

    private EventTrigger trigger;

    private Dictionary<EventTriggerType, TriggerFunction> TriggerHandlers = new Dictionary<EventTriggerType, TriggerFunction>(); 

    protected void Awake() {
        trigger = gameObject.GetComponent<EventTrigger>();
        if (trigger == null) {
            trigger = gameObject.AddComponent<EventTrigger>();
        }
    }

    /// <summary>
    /// Starts far in the past so that the first PointerDown always passes the throttle.
    /// </summary>
    private float lastTriggerTime = -100;

	public void AddEventTriggerHandler(EventTriggerType eventID, LuaFunction luaf) {
        if (TriggerHandlers.ContainsKey(eventID)) {
            RemoveEventTriggerHandler(eventID);
        }

        var eventEntry = new EventTrigger.Entry();
        eventEntry.eventID = eventID;
        eventEntry.callback = new EventTrigger.TriggerEvent();
        eventEntry.callback.AddListener((eventData) => {
            OnTrigger(luaf, eventData, eventID);
        });
        trigger.triggers.Add(eventEntry);

        var triggerFunction = new TriggerFunction();
        triggerFunction.eventID = eventID;
        triggerFunction.luaf = luaf;
        triggerFunction.eventEntry = eventEntry;

        TriggerHandlers.Add(eventID, triggerFunction);
    }

    private void OnTrigger(LuaFunction luaf, BaseEventData eventData, EventTriggerType eventID)
    {
        if (eventID == EventTriggerType.PointerDown)
        {
            Util.Log("lastTriggerTime:" + lastTriggerTime);
            // A PointerDown that comes less than AppConst.clickInterval seconds after the last
            // accepted one is dropped. Other event types are never throttled.
            if (Time.time - lastTriggerTime < AppConst.clickInterval)
                return;
            lastTriggerTime = Time.time;
        }

        if (luaf != null)
        {
            luaf.Call(eventData, gameObject);
        }
    }

    public void RemoveEventTriggerHandler(EventTriggerType eventID) {
        RemoveTriggerHandler(eventID);
        TriggerHandlers.Remove(eventID);
    }

    /// <summary>
    /// Leaves the dictionary unchanged, so OnDestroy can call this while it iterates over
    /// TriggerHandlers.
    /// </summary>
    private void RemoveTriggerHandler(EventTriggerType eventID) {
        TriggerFunction triggerData;
        if (TriggerHandlers.TryGetValue(eventID, out triggerData)) {
            triggerData.eventEntry.callback.RemoveAllListeners();
            // The Lua function is disposed here, so a caller must not reuse it after removing or
            // replacing the handler.
            triggerData.luaf.Dispose();
        }
    }

    protected void OnDestroy() {
        foreach (var keyValuePair in TriggerHandlers) {
            RemoveTriggerHandler(keyValuePair.Key);
        }
        TriggerHandlers.Clear();
        TriggerHandlers = null;
        trigger.triggers.Clear();
        trigger = null;
    } 
}
