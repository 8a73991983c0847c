/*
 * Reports whether a sequence is null or yields no elements. It stops at the first element, so at
 * most one item is enumerated; one overload serves non-generic sequences and one serves generic
 * sequences.
 */
using System.Collections;
using System.Collections.Generic;

namespace Bribeto.Shared {
    public static class IsNullOrEmptyExtension {
        public static bool IsNullOrEmpty(this IEnumerable source) {
            if(source != null) {
                foreach(object obj in source) {
                    return false;
                }
            }
            return true;
        }
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) {
            if(source != null) {
                foreach(T item in source) {
                    return false;
                }
            }
            return true;
        }
    }
}
