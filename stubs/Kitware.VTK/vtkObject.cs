// Stand-in for the Kitware.VTK object base, data and pipeline classes (ActiViz .NET, not served here),
// only the members the WPF head's 3D view calls. Compile-only stand-in, not run.
using System;

namespace Kitware.VTK
{
    public class vtkObjectEventArgs : EventArgs
    {
    }

    public class vtkObject : IDisposable
    {
        public delegate void vtkObjectEventHandler(vtkObject sender, vtkObjectEventArgs e);

        public void Modified()
        {
        }

        public void Dispose()
        {
        }
    }

    public class vtkDataArray : vtkObject
    {
        public void SetName(string name)
        {
        }

        public void SetNumberOfTuples(long number)
        {
        }

        /// <summary>
        /// Always IntPtr.Zero in this stub; VTK returns the address of the value at valueIndex.
        /// </summary>
        public IntPtr GetVoidPointer(long valueIndex) => IntPtr.Zero;
    }

    public class vtkShortArray : vtkDataArray
    {
        public static vtkShortArray New() => new vtkShortArray();
    }

    public class vtkPoints : vtkObject
    {
        public static vtkPoints New() => new vtkPoints();

        public void SetDataTypeToFloat()
        {
        }

        public void SetNumberOfPoints(long number)
        {
        }

        public IntPtr GetVoidPointer(long valueIndex) => IntPtr.Zero;
    }

    public class vtkPointData : vtkObject
    {
        public void SetScalars(vtkDataArray scalars)
        {
        }

        public void SetActiveScalars(string name)
        {
        }
    }

    public class vtkDataObject : vtkObject
    {
    }

    public class vtkPolyData : vtkDataObject
    {
        public static vtkPolyData New() => new vtkPolyData();

        public void SetPoints(vtkPoints points)
        {
        }

        /// <summary>
        /// A new object per call in this stub; VTK returns the polydata's own point data, so
        /// scalars set there persist.
        /// </summary>
        public vtkPointData GetPointData() => new vtkPointData();
    }

    public class vtkAlgorithmOutput : vtkObject
    {
    }

    public class vtkAlgorithm : vtkObject
    {
        public void SetInputData(vtkDataObject input)
        {
        }

        public void SetInputConnection(vtkAlgorithmOutput input)
        {
        }

        public vtkAlgorithmOutput GetOutputPort() => new vtkAlgorithmOutput();

        public void Update()
        {
        }
    }

    public class vtkVertexGlyphFilter : vtkAlgorithm
    {
        public static vtkVertexGlyphFilter New() => new vtkVertexGlyphFilter();
    }
}
