/*
 * Passes scope-change notifications between ScopeCollection instances through one static event.
 * The add accessor files each handler under a key: the ScopeSet Guid of its target if the target
 * is a ScopeCollection, otherwise Guid.Empty. Raise(scope) first calls the handlers under the
 * scope's ScopeSet Guid, skipping the scope itself. It then calls every handler under Guid.Empty.
 * All dictionary access goes through m_lock, but the handlers run outside it.
 */
using System;
using System.Collections.Generic;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
    public static class SynchronizationCoordinator
    {
        public static event ScopeChangeEvent ScopeChanged
        {
            add
            { 
               // A handler whose target is not a ScopeCollection, such as a static method with a
               // null Target, lands under Guid.Empty and is called on every Raise.
               ScopeCollection scopeCollectionInst=value.Target as ScopeCollection;

               Guid collectionGuid = Guid.Empty;
               
               if (scopeCollectionInst != null)
               {
                   collectionGuid = scopeCollectionInst.ScopeSet.Guid;
               }
               lock (m_lock)
               {
               // Add the collection guid to m_subscribers dictionary.
               if (!m_subscribers.ContainsKey(collectionGuid))
               {
                   m_subscribers.Add(collectionGuid, null);
               }

               if (m_subscribers[collectionGuid] != null)
               {
                   Delegate[] delegateList = m_subscribers[collectionGuid].GetInvocationList();
                   // Duplicates are judged by item Guid, not by delegate equality. If both targets
                   // are IItem objects with the same Guid, the new handler is dropped silently.
                   foreach (Delegate delegateInList in delegateList)
                   {
                       // If the target of delegate and target of value are same item then return.
                       if (delegateInList.Target is IItem && value.Target is IItem)
                       {
                           if (((IItem)delegateInList.Target).Guid == ((IItem)value.Target).Guid)
                           {
                               return; // don't allow
                           }
                       }
                   }
               }

               m_subscribers[collectionGuid] = m_subscribers[collectionGuid] + value;
               }
            }
            remove
            {
                ScopeCollection scopeCollectionInst = value.Target as ScopeCollection;

                Guid collectionGuid = Guid.Empty;

                if (scopeCollectionInst != null)
                {
                    collectionGuid = scopeCollectionInst.ScopeSet.Guid;
                }

                lock (m_lock)
                {
                    if (m_subscribers.ContainsKey(collectionGuid))
                    {
                        // Subtracting a handler that is not listed changes nothing. Removing the
                        // last one leaves the key mapped to null.
                        m_subscribers[collectionGuid] = m_subscribers[collectionGuid] - value;
                    }
                }
            }
        }

        public static void Raise(ScopeCollection scope)
        {
            if (scope != null)
            {
                // Get the currentList and see if scope.ScopeSet guid is corresponding to any 
                // key in m_subscribers dictionary. If no then get the empty guid and see if it 
                // exists in the m_subscribers dictionary.
                ScopeChangeEvent scopedHandlers = GetHandlers(scope.ScopeSet.Guid);
                // GetHandlers returns the delegate as it was under the lock. Delegates are
                // immutable, so adds and removes made during this call do not change the list
                // being run.
                if(scopedHandlers != null)
                {
                    Delegate currentList=scopedHandlers;
                    if(currentList!=null)
                    {
                        var currentDelegate = (ScopeChangeEvent)currentList;

                        Delegate[] delegateList = currentDelegate.GetInvocationList();                    

                        foreach (Delegate del in delegateList)
                        {
                            
                            // Exclude calling the same scope because call will happen when the scope has been
                            // updated.
                            ScopeChangeEvent scopeChangeEventDelegate = (ScopeChangeEvent)del;
                            // Only ScopeCollection targets are called in this pass. For example,
                            // if scopes A and B of set S both subscribe, Raise(A) calls B's
                            // handler with A.Guid but not A's.
                            if (scopeChangeEventDelegate.Target is ScopeCollection)
                            {
                                ScopeCollection scopeInList = (ScopeCollection)scopeChangeEventDelegate.Target;
                                if (scopeInList.Guid != scope.Guid)
                                {
                                    // A handler that throws stops the remaining handlers and the
                                    // Guid.Empty pass.
                                    scopeChangeEventDelegate.Invoke(scope.Guid);
                                }
                            }                                
                        }
                    }
                }

                // This pass runs even when no scoped list was found, and it has no self check.
                ScopeChangeEvent allHandlers = GetHandlers(Guid.Empty);
                if (allHandlers != null)
                {
                    Delegate currentList = allHandlers;
                    if (currentList != null)
                    {
                        var currentDelegate = (ScopeChangeEvent)currentList;
                        currentDelegate.Invoke(scope.Guid);
                    }
                }                
            }
        }

        private static ScopeChangeEvent GetHandlers(Guid key)
        {
            lock (m_lock)
            {
                ScopeChangeEvent handlers;
                m_subscribers.TryGetValue(key, out handlers);
                return handlers;
            }
        }

        private static Dictionary<Guid, ScopeChangeEvent> m_subscribers = new Dictionary<Guid, ScopeChangeEvent>();

        private static readonly object m_lock = new object();
    }
}
