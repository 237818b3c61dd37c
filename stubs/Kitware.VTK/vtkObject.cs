// Stand-in for the Kitware.VTK object base, data and pipeline classes (ActiViz .NET, not served here),
// only the members the WPF head's 3D view calls. Compile-only stand-in, not run.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Kitware.VTK
{
    public class vtkObjectEventArgs : EventArgs
    {
        public vtkObjectEventArgs(vtkObject caller, uint eventId)
        {
            Caller = caller;
            EventId = eventId;
        }

        public vtkObject Caller { get; }
        public uint EventId { get; }
    }

    public class vtkObject : IDisposable
    {
        public delegate void vtkObjectEventHandler(vtkObject sender, vtkObjectEventArgs e);

        public ulong MTime { get; private set; }

        public virtual void Modified() => MTime++;

        public virtual void Dispose()
        {
        }
    }

    public class vtkDataArray : vtkObject
    {
        private IntPtr _memory;
        private readonly int _components;
        private readonly int _elementSize;

        protected vtkDataArray(int components, int elementSize)
        {
            _components = components;
            _elementSize = elementSize;
        }

        public string Name { get; private set; }
        public long NumberOfTuples { get; private set; }

        public void SetName(string name) => Name = name;

        public void SetNumberOfTuples(long number)
        {
            if (_memory != IntPtr.Zero) Marshal.FreeHGlobal(_memory);
            NumberOfTuples = number;
            _memory = Marshal.AllocHGlobal((IntPtr)Math.Max(1, number * _components * _elementSize));
            Modified();
        }

        public IntPtr GetVoidPointer(long valueIndex) => _memory + (int)(valueIndex * _elementSize);

        public override void Dispose()
        {
            if (_memory != IntPtr.Zero) Marshal.FreeHGlobal(_memory);
            _memory = IntPtr.Zero;
        }
    }

    public class vtkShortArray : vtkDataArray
    {
        private vtkShortArray() : base(1, sizeof(short)) { }

        public static vtkShortArray New() => new vtkShortArray();
    }

    public class vtkPoints : vtkObject
    {
        private vtkDataArray _data = new vtkFloatPoints();

        public static vtkPoints New() => new vtkPoints();

        public void SetDataTypeToFloat() => _data = new vtkFloatPoints();

        public void SetNumberOfPoints(long number) => _data.SetNumberOfTuples(number);

        public IntPtr GetVoidPointer(long valueIndex) => _data.GetVoidPointer(valueIndex);

        public override void Dispose() => _data.Dispose();

        private class vtkFloatPoints : vtkDataArray
        {
            public vtkFloatPoints() : base(3, sizeof(float)) { }
        }
    }

    public class vtkPointData : vtkObject
    {
        private readonly List<vtkDataArray> _arrays = new List<vtkDataArray>();

        public vtkDataArray Scalars { get; private set; }

        public void SetScalars(vtkDataArray scalars)
        {
            if (!_arrays.Contains(scalars)) _arrays.Add(scalars);
            Scalars = scalars;
        }

        public int SetActiveScalars(string name)
        {
            var index = _arrays.FindIndex(a => a.Name == name);
            if (index >= 0) Scalars = _arrays[index];
            return index;
        }
    }

    public class vtkDataObject : vtkObject
    {
    }

    public class vtkPolyData : vtkDataObject
    {
        private readonly vtkPointData _pointData = new vtkPointData();

        public vtkPoints Points { get; private set; }

        public static vtkPolyData New() => new vtkPolyData();

        public void SetPoints(vtkPoints points) => Points = points;

        public vtkPointData GetPointData() => _pointData;
    }

    public class vtkAlgorithmOutput : vtkObject
    {
        public vtkAlgorithmOutput(vtkAlgorithm producer) => Producer = producer;

        public vtkAlgorithm Producer { get; }
    }

    public class vtkAlgorithm : vtkObject
    {
        public vtkDataObject InputData { get; private set; }
        public vtkAlgorithmOutput InputConnection { get; private set; }

        public void SetInputData(vtkDataObject input) => InputData = input;

        public void SetInputConnection(vtkAlgorithmOutput input) => InputConnection = input;

        public vtkAlgorithmOutput GetOutputPort() => new vtkAlgorithmOutput(this);

        public virtual void Update()
        {
        }
    }

    public class vtkVertexGlyphFilter : vtkAlgorithm
    {
        public static vtkVertexGlyphFilter New() => new vtkVertexGlyphFilter();
    }
}
