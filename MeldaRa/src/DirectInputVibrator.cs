/*
 * Builds and plays DirectInput force-feedback effects on one device. The constructor records the
 * device and the offsets of up to three of its objects. AddForce then finds the device's first
 * effect of the requested type, fills an Effect with direction, axes, duration, gain and a
 * constant-force magnitude, creates an EffectObject and stores it in a list, returning its
 * position. SendForce and StopForce start and stop a stored effect by that position, and
 * ClearForces unloads them all and empties the list. Every method catches exceptions and passes
 * them to EmbJoystick.HandleError instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.DirectX.DirectInput;

namespace MeldaRa
{
    #region DirectInputVibrator 
    public class DirectInputVibrator
    {
        private const int DIJOFS_X = 0;
        private const int DIJOFS_Y = 4;
        private const int DIJOFS_Z = 8;
        private const int DI_DEGREES = 100;

        /// <summary>
        /// Effect objects in the order AddForce created them; an AddForce return value is a
        /// position in this list. Null when the constructor returned early.
        /// </summary>
        private readonly List<EffectObject> pForces;
        /// <summary>
        /// Offsets of up to three device objects, or null when none were found or the device lacks
        /// force feedback.
        /// </summary>
        private readonly int[] axis;
        /// <summary>
        /// effect and effectObj are overwritten on each successful AddForce match, so they describe
        /// the most recently built effect.
        /// </summary>
        public Effect effect;
        public EffectObject effectObj;
        readonly Device device;

        /// <summary>
        /// A null device or one without force feedback makes the constructor return at once,
        /// leaving device, pForces and axis null.
        /// </summary>
        public DirectInputVibrator(Device dev)
        {
            try
            {
                if ((dev == null) || (!dev.Caps.ForceFeedback))
                {
                    return;
                }
                device = dev;
                pForces = new List<EffectObject>();
                axis = null;
                foreach (DeviceObjectInstance instance in dev.Objects)
                {
                    // Only objects whose Flags value has its lowest bit set contribute their
                    // Offset here.
                    if ((instance.Flags & 1) != 0)
                    {
                        // The array grows by one per match and copies the earlier offsets across,
                        // so entries keep the order in which the device lists its objects.
                        if (axis != null)
                        {
                            int[] dst = new int[axis.Length + 1];
                            axis.CopyTo(dst, 0);
                            axis = dst;
                        }
                        else
                        {
                            axis = new int[1];
                        }
                        axis[axis.Length - 1] = instance.Offset;
                        // Collection stops at three, so axis ends up null or holding one to three
                        // offsets.
                        if (axis.Length == 3)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Fields assigned before the failure keep their values, and fields not yet reached
                // stay null.
                EmbJoystick.HandleError(dev, exception);
            }
        }

        public int AddForce(EffectType type, int magnitude, EffectFlags flags, int duration, int gain)
        {
            try
            {
                // axis is assigned only after device and pForces, so a non-null axis also means
                // the list exists.
                if (axis == null)
                {
                    return -1;
                }
                if ((device == null) || (!device.Caps.ForceFeedback))
                {
                    return -1;
                }
                EffectObject effectObject = null;
                // The loop takes the first listed effect whose type code, as given by
                // DInputHelper.GetTypeCode, equals the integer value of type.
                foreach (EffectInformation information in device.GetEffects(EffectType.All))
                {
                    if (DInputHelper.GetTypeCode(information.EffectType) == (int)type)
                    {
                        Effect effect = new Effect();
                        int[] directionArray = new int[axis.Length];
                        int[] axesArray = new int[axis.Length];

                        // The first direction entry depends on flags matched exactly:
                        // ObjectOffsets|Cartesian gives 1, ObjectOffsets|Spherical gives 9000, and
                        // any other combination, such as Cartesian without ObjectOffsets, gives
                        // 18000.
                        if (flags == (EffectFlags.ObjectOffsets | EffectFlags.Cartesian))
                        {
                            directionArray[0] = 1;
                        }
                        else if (flags == (EffectFlags.ObjectOffsets | EffectFlags.Spherical))
                        {
                            directionArray[0] = 9000;
                        }
                        else
                        {
                            directionArray[0] = 18000;
                        }

                        // Direction and axes arrays have one entry per collected offset; with two
                        // offsets the second direction is 0 and the axes are X then Y.
                        if (axis.Length == 2)
                        {
                            directionArray[1] = 0;
                            // Axes are given by the fixed offsets DIJOFS_X, DIJOFS_Y and
                            // DIJOFS_Z, not by the offsets collected in the constructor.
                            axesArray[0] = DIJOFS_X;
                            axesArray[1] = DIJOFS_Y;
                            effect.SetDirection(directionArray);
                            effect.SetAxes(axesArray);

                        }
                        else if (axis.Length == 3)
                        {
                            directionArray[1] = 0;
                            directionArray[2] = 0;
                            axesArray[0] = DIJOFS_X;
                            axesArray[1] = DIJOFS_Y;
                            axesArray[2] = DIJOFS_Z;
                            effect.SetDirection(directionArray);
                            effect.SetAxes(axesArray);
                        }
                        else //case of no better result
                        {
                            // With a single collected offset the direction is one zero and the
                            // axes array holds one zero offset.
                            effect.SetDirection(new int[axis.Length]);
                            effect.SetAxes(new int[1]);
                        }
                        effect.EffectType = type;
                        // One Condition slot per collected offset, left at default values.
                        effect.ConditionStruct = new Condition[axis.Length];
                        effect.Duration = duration;
                        effect.Gain =gain;

                        ConstantForce constantForce = new ConstantForce();
                        constantForce.Magnitude = magnitude;
                        effect.Constant = constantForce;

                        effect.SamplePeriod = 0;
                        effect.TriggerButton = -1;
                        effect.TriggerRepeatInterval = -1;
                        effect.Flags = flags;
                        effect.UsesEnvelope = false;
                        // The EffectObject is created on the device using the matched effect's
                        // GUID.
                        effectObject = new EffectObject(information.EffectGuid, effect, device);
                        this.effect = effect;
                        this.effectObj = effectObject;
                        break;
                    }
                }
                // The new entry's position is returned: the first AddForce after construction or
                // ClearForces returns 0, the next returns 1.
                pForces.Add(effectObject);
                return (pForces.Count - 1);
            }
            catch (Exception exception)
            {
                EmbJoystick.HandleError(device, exception);
                // -1 is the failure value, the same one returned when there is no axis or no force
                // feedback.
                return -1;
            }
        }

        /// <summary>
        /// Plays the effect stored at index. Nothing happens without a force-feedback device or
        /// with an empty list. An index outside the list raises an exception that goes to
        /// HandleError.
        /// </summary>
        public void SendForce(int index)
        {
            try
            {
                if ((device == null) || (!device.Caps.ForceFeedback))
                {
                }
                else if (pForces.Count > 0)
                {
                    // Start is asked for one iteration with the NoDownload flag.
                    pForces[index].Start(1, EffectStartFlags.NoDownload);

                }
            }
            catch (Exception exception)
            {
                EmbJoystick.HandleError(device, exception);
            }
        }

        /// <summary>
        /// Stops the effect at index, with the same guards and error handling as SendForce.
        /// </summary>
        public void StopForce(int index)
        {
            try
            {
                if ((device == null) || (!device.Caps.ForceFeedback))
                {
                }
                else if (pForces.Count > 0)
                {
                    pForces[index].Stop();
                }
            }
            catch (Exception exception)
            {
                EmbJoystick.HandleError(device, exception);
            }
        }

        /// <summary>
        /// Unloads every stored effect and then empties the list, so positions returned by earlier
        /// AddForce calls no longer refer to anything.
        /// </summary>
        public void ClearForces()
        {
            try
            {
                if ((device == null) || (!device.Caps.ForceFeedback))
                {
                }
                else
                {
                    for (int i = 0; i < pForces.Count; i++)
                    {
                        if (pForces.Count > 0)
                        {
                            pForces[i].Unload();
                        }
                    }
                    // After clearing, numbering restarts from 0 on the next AddForce.
                    pForces.Clear();
                }
            }
            catch (Exception exception)
            {
                EmbJoystick.HandleError(device, exception);
            }
        }
    }
    #endregion
}
