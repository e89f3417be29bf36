/*
 * Connects touch-panel and smart-object button signals to handler callbacks, and sends text,
 * numbers, icons, list sizes and feedback states back to the panel. Each registration method
 * stores a PressesObject in a signal's UserObject. It fills one of the Press, Hold or Release
 * slots and keeps whatever the other slots already held. When that signal changes, PanelSigChange
 * and PanelSmartObjectSigChange read the stored object and run the matching slot. A Hold slot is
 * deferred through a 500 ms timer, and both event paths share HoldTimer, HoldAction and
 * HoldTriggered. Panel must be assigned before any register or send call, because every one of
 * them reads it.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.DeviceSupport;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;
using Serilog;
using Serilog.Core;

namespace ElsaRen.Program.Handheld_Remotes
{
    /// <summary>
    /// The constructor is protected, so only derived classes can create an instance. They supply
    /// the panel and wire its signal events to the two handlers below.
    /// </summary>
    public class SmartObjectController : HandHeldSignalRBase
    {
        /// <summary>
        /// Every Add, Send, Set and Feedback method reads this property. If it is still null when
        /// one of them is called, that call throws.
        /// </summary>
        protected BasicTriListWithSmartObject Panel { get; set; }

        protected TouchpanelVoipReservedSigs Voip { get; set; }

        /// <summary>
        /// Lookup tables keyed by int, with companion size counters. This class only declares them,
        /// so derived classes fill them and give them meaning.
        /// </summary>
        protected Dictionary<int, TransIcons> FireIconList { get; set; }

        protected Dictionary<int, string> FireRoomList { get; set; }

        protected CTimer FireTimer { get; set; }

        protected int FireListSize { get; set; }

        protected Dictionary<int, TransIcons> DoorIconList { get; set; }

        protected Dictionary<int, string> DoorRoomList { get; set; }

        protected int DoorListSize { get; set; }

        protected int LightsEquipId { get; set; }

        protected int ShadesEquipId { get; set; }

        protected Dictionary<int, TransIcons> ClimateIconList { get; set; }

        protected Dictionary<int, string> ClimateRoomList { get; set; }

        protected Dictionary<int, string> LightingRoomsList { get; set; }

        protected Dictionary<int, TransIcons> LightingAreaIconList { get; set; }

        protected int LightingAreaListSize { get; set; }

        protected Dictionary<int, string> LightingLoadList { get; set; }

        protected Dictionary<int, string> ShadesRoomsList { get; set; }

        protected Dictionary<int, TransIcons> ShadesAreaIconList { get; set; }

        protected int ShadesAreaListSize { get; set; }

        protected Dictionary<int, string> ShadesLoadList { get; set; }

        protected Dictionary<int, string> FloorsList { get; set; }

        protected int FloorsListSize { get; set; }

        protected Dictionary<int, string> ProfilesList { get; set; }

        protected int ProfilesListSize { get; set; }

        protected int ClimateListSize { get; set; }

        protected ushort Tpid { get; set; }

        /// <summary>
        /// One timer is shared by both signal handlers, so only one hold can be pending at a time.
        /// A new press that carries a Hold handler disposes the previous timer.
        /// </summary>
        protected CTimer HoldTimer { get; set; }

        /// <summary>
        /// Every release reads this flag and then resets it. While it is true, the release skips
        /// the button's Release handler.
        /// </summary>
        protected bool HoldTriggered { get; set; }

        protected CTimer FireUpdateTimer { get; set; }

        /// <summary>
        /// Holds the handler for the pending hold so HoldPress can run it when the timer fires. A
        /// release sets it to null.
        /// </summary>
        protected Action HoldAction { get; set; }

        private Logger Log { get; set; }

        protected SmartObjectController(Logger log, IpAddressData mainIp)
            : base(mainIp)
        {
            // Used only by the catch blocks of the two signal-change handlers.
            Log = log;
        }

        protected static int GetLsb(int intValue)
        {
            // Keeps the low 16 bits, which is the range a ushort join can hold. For example,
            // 0x12345 (74565) becomes 0x2345 (9029).
            return intValue & 0xffff;
        }

        protected void AddPressAction(ushort join, Action method)
        {
            // A null UserObject means nothing has been registered on this join yet. The new object
            // carries only the Press slot.
            if (Panel.BooleanOutput[join].UserObject == null)
            {
                Panel.BooleanOutput[join].UserObject = new PressesObject {Press = method};
            }
            else
            {
                // The cast throws if UserObject holds some other type. Nothing here catches that,
                // so the exception reaches the caller. Only Press is replaced, and any Hold or
                // Release already set stays in place.
                var o = (PressesObject) Panel.BooleanOutput[join].UserObject;
                o.Press = method;
                Panel.BooleanOutput[join].UserObject = o;
            }
        }

        /// <summary>
        /// Targets the list item's "Item {line} Checked" output, which is a different signal from
        /// the Pressed and Press outputs used by the methods below.
        /// </summary>
        protected void AddPressActionSoChecked(uint sId, uint line, Action method)
        {
            if (Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Checked"].UserObject == null)
            {
                Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Checked"].UserObject = new PressesObject
                    {Press = method};
            }
            else
            {
                var o =
                    (PressesObject) Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Checked"].UserObject;
                o.Press = method;
                Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Checked"].UserObject = o;
            }
        }

        /// <summary>
        /// Registers on "Item {line} Pressed". AddReleaseActionSoPressed writes the Release slot of
        /// the same object, so one signal can carry both handlers.
        /// </summary>
        protected void AddPressActionSoPressed(uint sId, uint line, Action method)
        {
            if (Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Pressed"].UserObject == null)
            {
                Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Pressed"].UserObject = new PressesObject
                    {Press = method};
            }
            else
            {
                var o =
                    (PressesObject) Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Pressed"].UserObject;
                o.Press = method;
                Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Pressed"].UserObject = o;
            }
        }

        /// <summary>
        /// Mirrors AddPressActionSoPressed but fills the Release slot. A Press slot set earlier on
        /// this signal is kept.
        /// </summary>
        protected void AddReleaseActionSoPressed(uint sId, uint line, Action method)
        {
            if (Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Pressed"].UserObject == null)
            {
                Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Pressed"].UserObject =
                    new PressesObject {Release = method};
            }
            else
            {
                var o =
                    (PressesObject) Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Pressed"].UserObject;
                o.Release = method;
                Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Pressed"].UserObject = o;
            }
        }

        /// <summary>
        /// Uses the "Item {line} Press" signal name. AddReleaseActionSo with three arguments pairs
        /// with this method.
        /// </summary>
        protected void AddPressActionSo(uint sId, uint line, Action method)
        {
            if (Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Press"].UserObject == null)
            {
                Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Press"].UserObject = new PressesObject
                    {Press = method};
            }
            else
            {
                var o = (PressesObject) Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Press"].UserObject;
                o.Press = method;
                Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Press"].UserObject = o;
            }
        }

        /// <summary>
        /// This overload addresses the "press{line}" signal name rather than "Item {line} Press".
        /// The Hold and Release overloads that take subPageRef use the same names.
        /// </summary>
        protected void AddPressActionSo(uint sId, uint line, Action method, bool subPageRef)
        {
            if (Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject == null)
            {
                Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject = new PressesObject {Press = method};
            }
            else
            {
                var o = (PressesObject) Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject;
                o.Press = method;
                Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject = o;
            }
        }

        /// <summary>
        /// The given string is used as the entire signal name, without any "Item" or "press"
        /// pattern around it.
        /// </summary>
        protected void AddPressActionKeypad(uint sId, string line, Action method)
        {
            if (Panel.SmartObjects[sId].BooleanOutput[$"{line}"].UserObject == null)
            {
                Panel.SmartObjects[sId].BooleanOutput[$"{line}"].UserObject = new PressesObject {Press = method};
            }
            else
            {
                var o = (PressesObject) Panel.SmartObjects[sId].BooleanOutput[$"{line}"].UserObject;
                o.Press = method;
                Panel.SmartObjects[sId].BooleanOutput[$"{line}"].UserObject = o;
            }
        }

        /// <summary>
        /// Convert.ToUInt16 throws OverflowException for values outside 0 to 65535, and
        /// FormatException for strings that are not numbers. Once a Hold slot is set, a press on
        /// this join no longer runs its Press slot.
        /// </summary>
        protected void AddHoldAction(IConvertible join, Action method)
        {
            if (Panel.BooleanOutput[Convert.ToUInt16(join)].UserObject == null)
            {
                Panel.BooleanOutput[Convert.ToUInt16(join)].UserObject = new PressesObject {Hold = method};
            }
            else
            {
                var o = (PressesObject) Panel.BooleanOutput[Convert.ToUInt16(join)].UserObject;
                o.Hold = method;
                Panel.BooleanOutput[Convert.ToUInt16(join)].UserObject = o;
            }
        }

        /// <summary>
        /// Fills the Hold slot on the "press{line}" signal, so that button's Press slot will no
        /// longer run on a press.
        /// </summary>
        protected void AddHoldActionSo(uint sId, uint line, Action method, bool subPageRef)
        {
            if (Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject == null)
            {
                Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject = new PressesObject {Hold = method};
            }
            else
            {
                var o = (PressesObject) Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject;
                o.Hold = method;
                Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject = o;
            }
        }

        /// <summary>
        /// Release runs when the signal goes false, unless HoldTriggered is set at that moment.
        /// </summary>
        protected void AddReleaseAction(uint join, Action method)
        {
            if (Panel.BooleanOutput[join].UserObject == null)
            {
                Panel.BooleanOutput[join].UserObject = new PressesObject {Release = method};
            }
            else
            {
                var o = (PressesObject) Panel.BooleanOutput[join].UserObject;
                o.Release = method;
                Panel.BooleanOutput[join].UserObject = o;
            }
        }

        /// <summary>
        /// Pairs with the three-argument AddPressActionSo on "Item {line} Press".
        /// </summary>
        protected void AddReleaseActionSo(uint sId, uint line, Action method)
        {
            if (Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Press"].UserObject == null)
            {
                Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Press"].UserObject =
                    new PressesObject {Release = method};
            }
            else
            {
                var o = (PressesObject) Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Press"].UserObject;
                o.Release = method;
                Panel.SmartObjects[sId].BooleanOutput[$"Item {line} Press"].UserObject = o;
            }
        }

        /// <summary>
        /// Pairs with AddPressActionSo and AddHoldActionSo on "press{line}".
        /// </summary>
        protected void AddReleaseActionSo(uint sId, uint line, Action method, bool subPageRef)
        {
            if (Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject == null)
            {
                Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject =
                    new PressesObject {Release = method};
            }
            else
            {
                var o = (PressesObject) Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject;
                o.Release = method;
                Panel.SmartObjects[sId].BooleanOutput[$"press{line}"].UserObject = o;
            }
        }

        protected void SendIText(uint serialJoin, string text)
        {
            // Writes the panel's serial input, so the value shown on the panel changes at once.
            Panel.StringInput[serialJoin].StringValue = text;
        }

        protected void SendANumber(uint join, ushort value)
        {
            Panel.UShortInput[join].UShortValue = value;
        }

        protected void SendSoText(uint sId, uint line, string text)
        {
            // Sets the label of one list item, with item numbering starting at 1.
            Panel.SmartObjects[sId].StringInput[$"Set Item {line} Text"].StringValue = text;
        }

        protected void SendSpRefText(uint sid, uint line, string text)
        {
            Panel.SmartObjects[sid].StringInput[$"text-o{line}"].StringValue = text;
        }

        protected void SendSpRefFeedback(uint sid, uint line, bool state)
        {
            Panel.SmartObjects[sid].BooleanInput[$"fb{line}"].BoolValue = state;
        }

        protected void SendSoIcon(uint sId, uint line, uint icon)
        {
            // The icon is cast to ushort, so values above 65535 keep only their low 16 bits.
            Panel.SmartObjects[sId].UShortInput[$"Set Item {line} Icon Analog"].UShortValue = (ushort) icon;
        }

        protected void SendSoScrollTo(uint sid, uint index)
        {
            // Scrolls the list so that the given index is in view.
            Panel.SmartObjects[sid].UShortInput["ScrollTo"].UShortValue = (ushort) index;
        }

        protected void SendSoSelected(uint sid, uint index)
        {
            Panel.SmartObjects[sid].UShortInput["Selected"].UShortValue = (ushort) index;
        }

        protected void SendSpRefIcon(uint sid, uint line, uint icon)
        {
            Panel.SmartObjects[sid].UShortInput[$"an_fb{line}"].UShortValue = (ushort) icon;
        }

        /// <summary>
        /// One flag drives both signals, so an item is either shown and enabled or hidden and
        /// disabled.
        /// </summary>
        protected void SetSoEnableVisible(uint sId, uint line, bool visible)
        {
            Panel.SmartObjects[sId].BooleanInput[$"Item {line} Enabled"].BoolValue = visible;
            Panel.SmartObjects[sId].BooleanInput[$"Item {line} Visible"].BoolValue = visible;
        }

        protected void SetSoVisible(uint sId, uint line, bool visible)
        {
            Panel.SmartObjects[sId].BooleanInput[$"Item {line} Visible"].BoolValue = visible;
        }

        protected void SetSoListSize(uint sId, uint size)
        {
            // Sets how many list items the panel shows. Entries beyond this count are hidden,
            // however many were filled.
            Panel.SmartObjects[sId].UShortInput["Set Number of Items"].UShortValue = (ushort) size;
        }

        protected void FeedbackHandler(uint join, bool state)
        {
            // Drives the button's feedback state on the panel, for example to light it as active.
            Panel.BooleanInput[join].BoolValue = state;
        }

        protected bool GetFeedBackState(uint join)
        {
            // Reads back the value last written to the panel's input. This is the program's own
            // feedback, not the user's press state.
            return Panel.BooleanInput[join].BoolValue;
        }

        protected void FeedbackHandlerSoSelected(uint sid, uint index, bool state)
        {
            // Sets only the one item. FeedbackHandlerSoSelectedUnsetAll clears every item.
            Panel.SmartObjects[sid].BooleanInput[$"Item {index} Selected"].BoolValue = state;
        }

        /// <summary>
        /// Walks the items of the smart object up to the first that has no Selected signal. Item names
        /// run from 1 because the panel numbers items from 1.
        /// </summary>
        protected void FeedbackHandlerSoSelectedUnsetAll(uint sid)
        {
            for (var i = 1; Panel.SmartObjects[sid].BooleanInput[$"Item {i} Selected"] != null; i++)
            {
                Panel.SmartObjects[sid].BooleanInput[$"Item {i} Selected"].BoolValue = false;
            }
        }

        protected void FeedbackHandlerSpRef(uint sid, uint index, bool state)
        {
            // Uses the same "fb{index}" signal that SendSpRefFeedback writes.
            Panel.SmartObjects[sid].BooleanInput[$"fb{index}"].BoolValue = state;
        }

        /// <summary>
        /// Timer callback for a held button. A release that cleared HoldAction meanwhile leaves
        /// nothing to run.
        /// </summary>
        protected void HoldPress(object o)
        {
            HoldAction?.Invoke();
        }

        protected void PanelSigChange(BasicTriList currentDevice, SigEventArgs args)
        {
            try
            {
                // Signals that have no PressesObject, such as joins with nothing registered, are
                // ignored.
                if (!(args.Sig.UserObject is PressesObject objectToProcess))
                {
                    return;
                }

                // A true value is a press and a false value is a release.
                if (args.Sig.BoolValue)
                {
                    // Press runs at once only when no Hold is registered. A button that has a Hold
                    // never runs its Press slot.
                    if (objectToProcess.Hold == null)
                    {
                        if (objectToProcess.Press != null)
                        {
                            objectToProcess.Press();
                        }
                    }
                    else
                    {
                        // The hold fires only if the release arrives after 500 ms. A second press
                        // before release disposes the earlier timer before replacing HoldTimer and
                        // HoldAction.
                        HoldTimer?.Dispose();
                        HoldTimer = new CTimer(HoldPress, 500); //wait 500ms
                        HoldAction = objectToProcess.Hold;
                    }
                }
                else
                {
                    // Disposing the timer stops a hold that has not fired yet, and clearing
                    // HoldAction means a late HoldPress finds nothing to run.
                    HoldTimer?.Dispose();
                    HoldAction = null;
                    // When HoldTriggered is set, the release skips Release, so a completed hold is
                    // not followed by a release action.
                    if (!HoldTriggered)
                    {
                        if (objectToProcess.Release != null)
                        {
                            objectToProcess.Release();
                        }
                    }

                    // Reset on every release so the next press and release pair starts clean.
                    HoldTriggered = false;
                }
            }
            catch (Exception e)
            {
                // Any exception thrown by a handler or a cast is logged together with the event
                // arguments, and the event is dropped.
                Log.Error(e, $"Unable to Process sig change {args}");
            }
        }

        /// <summary>
        /// Follows the same press, hold and release flow as PanelSigChange for smart-object
        /// signals. It uses the same shared hold state.
        /// </summary>
        protected void PanelSmartObjectSigChange(GenericBase currentDevice, SmartObjectEventArgs args)
        {
            try
            {
                if (!(args.Sig.UserObject is PressesObject objectToProcess))
                {
                    return;
                }

                if (args.Sig.BoolValue)
                {
                    if (objectToProcess.Hold == null)
                    {
                        if (objectToProcess.Press != null)
                        {
                            objectToProcess.Press();
                        }
                    }
                    else
                    {
                        HoldTimer?.Dispose();
                        HoldTimer = new CTimer(HoldPress, 500); //wait 500ms

                        HoldAction = objectToProcess.Hold;
                    }
                }
                else
                {
                    // Checks Disposed before disposing, but otherwise clears the hold exactly as
                    // PanelSigChange does.
                    if (HoldTimer != null && !HoldTimer.Disposed)
                    {
                        HoldTimer.Dispose();
                    }

                    HoldAction = null;
                    if (!HoldTriggered)
                    {
                        if (objectToProcess.Release != null)
                        {
                            objectToProcess.Release();
                        }
                    }

                    HoldTriggered = false;
                }
            }
            catch (Exception e)
            {
                // This log entry does not include the event arguments.
                Log.Error(e, "Smart Object SigChange Exception");
            }
        }

        /// <summary>
        /// Casts the value to DynamicIcons, then parses its name back into that enum, ignoring
        /// case. If the parse throws, the method returns 0.
        /// </summary>
        protected ushort DlToTrans(ushort dl)
        {
            var resource = (DynamicIcons) dl;
            try
            {
                var transResource = Enum.Parse(typeof(DynamicIcons), resource.ToString(), true);
                return (ushort) transResource;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Gives the absolute join offset of a signal inside a repeated list row. For increment 4,
        /// itemPosition 2 and listItemIndex 3, the result is 3*4 - (4-2) = 10. The method expects
        /// listItemIndex to be at least 1 and itemPosition to be no more than increment. Otherwise
        /// the unsigned arithmetic wraps around.
        /// </summary>
        protected uint CalculateOffset(uint increment, uint itemPosition, uint listItemIndex)
        {
            if (listItemIndex == 1)
                return itemPosition;
            return (listItemIndex * increment) - (increment - itemPosition);
        }
    }
}
