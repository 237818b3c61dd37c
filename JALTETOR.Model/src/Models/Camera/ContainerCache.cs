using System;
using System.Collections.Generic;

namespace JALTETOR.Model.Models.Camera
{
  /// <summary>
  /// Bounded FIFO of containers; when full, the oldest one is disposed on eviction, and Dispose
  /// disposes them all.
  /// </summary>
  public class ContainerCache<T>:IDisposable
  {
    #region Member

    private List<T> _containerList;
    private T _currentObj;

    #endregion

    #region Properties
    public int MaxSize { get; }
    public int CurrentSize { get => _containerList != null ? _containerList.Count : 0;}

    #endregion
    object _lockListObject = new object();
    object _lockCurrentObject = new object();
    #region Methods
    public ContainerCache(int maxSize)
    {
      MaxSize = maxSize;
      _containerList = new List<T>(maxSize);
    }

    /// <summary>
    /// adds an container reference to the queue, if the maximum size is already reached an old container will be disposed and removed from the queue
    /// </summary>
    /// <param name="obj"></param>
    public void Enqueue(T obj)
    {
      // A cache of size zero keeps nothing, so GetLastElement also returns the default.
      if (MaxSize == 0) return;

      lock (_lockListObject)
      {
        if (_containerList.Count == MaxSize)
        {
          (_containerList[0] as IDisposable)?.Dispose();
          _containerList.RemoveAt(0);
        }

        _containerList.Add(obj);

        // The latest item has its own lock, so GetLastElement does not wait on list updates. It
        // is set under the list lock too, so it is always the item added last (never one that a
        // concurrent Enqueue has already evicted).
        lock (_lockCurrentObject)
        {
          _currentObj = obj;
        }
      }
    }

    /// <summary>
    /// returns a container if an container at the specified index is found
    /// </summary>
    /// <param name="index"></param>
    /// <returns>the container or null if no container was found</returns>
    public T GetElementAt(int index)
    {     

      lock (_lockListObject)
      {
        // Negative indices are not checked and will throw.
        if (index < _containerList.Count)
          return _containerList[index];
        else return default;
      }
    }

    public T GetLastElement()
    {
      lock (_lockCurrentObject)
      {
        return _currentObj;
      }
    }

    /// <summary>
    /// Disposes this object and the underlying queue
    /// </summary>
    public void Dispose()
    {
      // Items are disposed but MaxSize stays, so the cache can keep being filled afterwards.
      lock (_lockListObject)
      {
        foreach (var element in _containerList)
        {
          (element as IDisposable)?.Dispose();
        }
        _containerList.Clear();
        lock (_lockCurrentObject)
        {
          _currentObj = default;
        }
      }      
    }

    #endregion
  }
}
