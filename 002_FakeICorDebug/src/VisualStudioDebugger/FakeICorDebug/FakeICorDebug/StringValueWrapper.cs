/*
 * Contains the string wrapper and CorValueWrapperFactory, which turns a raw ICorValue into the
 * wrapper class that matches its shape. StringValueWrapper extends ObjectHeapValueWrapper with
 * ICorDebugStringValue and reads length and characters from the value's string view. The factory
 * runs every cast test first and then checks the results in a fixed order: string, box, generic,
 * array, reference, object. A combination that matches none of them throws. The wrappers in these
 * files call the factory again whenever they hand out a child value, such as an element, a field
 * or a dereferenced target.
 */
using Ilrun;
using System;
using System.Text;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class StringValueWrapper : ObjectHeapValueWrapper, ICorDebugStringValue
    {
        private ICorStringValue m_value;
        
        internal StringValueWrapper(ICorValue value, FakeProcess process) : base(value, process)
        {
            m_value = value.CastToStringValue();
        }

        public override int Size
        {
            get { return ((ICorValue)m_value).Size; }
        }

        public void GetLength(out uint pcchString)
        {
            pcchString = (uint)m_value.Length;
        }

        /// <summary>
        /// cchString is the capacity of str; the underlying string value writes the characters and
        /// sets pcchString.
        /// </summary>
        public void GetString(uint cchString, out uint pcchString, char[] str)
        {
            m_value.GetString(cchString, out pcchString, str);
        }
    }

    static class CorValueWrapperFactory 
    {
        internal static FakeValueBase GetFakeValue(ICorValue realValue, FakeProcess process) 
        {
            ICorObjectValue iCorObjectValue = realValue.CastToObjectValue();
            var corObjectValue = iCorObjectValue as CorObjectValue;
            bool isGeneric = realValue.CastToGenericValue() != null;
            bool isHeap = realValue.CastToHeapValue() != null;
            bool isObject = iCorObjectValue != null;
            bool isArray = realValue.CastToArrayValue() != null;
            bool isBox = realValue.CastToBoxValue() != null;
            bool isReference = realValue.CastToReferenceValue() != null;
            // A string needs both the STRING element type and a successful string cast.
            bool isString = (realValue.Type == System.Reflection.Adds.CorElementType.ELEMENT_TYPE_STRING &&
                realValue.CastToStringValue() != null);
            bool isHandle = realValue.CastToHandleValue() != null;
            // IsComObject is consulted only for CorObjectValue instances; any other object view
            // counts as non-COM.
            bool isComObject = (corObjectValue != null) ? corObjectValue.IsComObject : false;

            // Strings are tested first, so a string that also passes the object or heap casts
            // still gets StringValueWrapper.
            if (isString) {
                return new StringValueWrapper(realValue, process);
            }

            if (isBox) {
                return new BoxValueWrapper(realValue.CastToBoxValue(), process);
            }

            // Generic order: reference, then heap object (COM or not), then non-heap object, then
            // neither object nor heap, then heap array. Example: a generic heap value that is
            // neither object nor array reaches NotImplementedException.
            if (isGeneric) 
            {
                if (isReference) {
                    return new GenericReferenceValueWrapper(realValue.CastToReferenceValue(), process);
                } else if (isHeap && isObject) {
                    if (isComObject)
                        return new ComObjectGenericHeapValueWrapper(realValue, process);
                    return new GenericHeapObjectValueWrapper(realValue, process);
                } else if (isObject && !isHeap) {
                    return new GenericObjectValueWrapper(realValue, process);
                } else if (!isObject && !isHeap) {
                    return new GenericValueWrapper(realValue, process);;
                } else if (isHeap && !isObject && isArray) {
                    return new GenericArrayValueWrapper(realValue, process);
                } else {
                    throw new System.NotImplementedException();
                }
            }

            // Non-generic arrays are matched before references and objects.
            if (isArray)
                return new ArrayValueWrapper(realValue, process);

            if (isReference) {
                // Handles are checked before plain references, because a handle also passes the
                // reference cast.
                if (isHandle)
                    return new HandleValueWrapper(realValue.CastToHandleValue(), process);
                return new ReferenceValueWrapper(realValue.CastToReferenceValue(), process);
            }

            if (isObject) {
                if (isHeap) {
                    if (isComObject)
                        return new ComObjectHeapValueWrapper(realValue, process);
                    return new ObjectHeapValueWrapper(realValue, process);
                }
                // Non-heap, non-generic objects get the same wrapper as generic non-heap objects.
                return new GenericObjectValueWrapper(realValue, process);
            }

            // Thrown for a value that matched none of the cases above.
            throw new NotImplementedException();
        }
    }
}
