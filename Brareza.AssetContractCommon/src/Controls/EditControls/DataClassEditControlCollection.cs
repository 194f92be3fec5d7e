/*
 * Holds data class edit controls keyed by data class Guid, as a typed wrapper over the non-generic
 * DictionaryBase. Every key and value passes through the inner Dictionary, so the collection can
 * be enumerated as DictionaryEntry pairs.
 */
using System;
using Brareza.Common;
using System.Collections;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
  #region DataClassEditControlCollection



  [Serializable()]
  public class DataClassEditControlCollection : DictionaryBase
  {

    #region Constructor


    public DataClassEditControlCollection()
      : base()
    {
    }

    #endregion Constructor


    #region Properties


    public ICollection Keys
    {
      get { return Dictionary.Keys; }
    }


    public ICollection Values
    {
      get { return Dictionary.Values; }
    }


    /// <summary>
    /// The getter casts with "as", so a missing Guid or a stored value that is not an
    /// IDataClassEditControl comes back as null. The setter adds a new entry or replaces an
    /// existing one.
    /// </summary>
    public IDataClassEditControl this[Guid dataClassGuid]
    {
      get { return (Dictionary[dataClassGuid] as IDataClassEditControl); }
      set { Dictionary[dataClassGuid] = value; }
    }

    #endregion Properties


    #region Methods


    /// <summary>
    /// Unlike the indexer setter, Add throws ArgumentException when the Guid is already present.
    /// </summary>
    public void Add(Guid dataClassGuid, IDataClassEditControl value)
    {
      Dictionary.Add(dataClassGuid, value);
    }

    public bool Contains(Guid dataClassGuid)
    {
      return Dictionary.Contains(dataClassGuid);
    }

    public void Remove(Guid dataClassGuid)
    {
      Dictionary.Remove(dataClassGuid);
    }

    #endregion Methods
  }

  #endregion DataClassEditControlCollection
}
