// Stand-in for LiveCharts (WPF), which no registry here serves: the chart values and the global
// mapper registry that the panel calls. It draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T> { }

    public static class Charting
    {
        private static readonly Dictionary<Type, object> Configurations = new Dictionary<Type, object>();

        /// <summary>Registers the mapper every chart of T uses.</summary>
        public static void For<T>(object configuration) => Configurations[typeof(T)] = configuration;
    }
}

namespace LiveCharts.Configurations
{
    public class CartesianMapper<T>
    {
        public Func<T, double> XMapper { get; private set; }
        public Func<T, double> YMapper { get; private set; }
        public CartesianMapper<T> X(Func<T, double> mapper) { XMapper = mapper; return this; }
        public CartesianMapper<T> Y(Func<T, double> mapper) { YMapper = mapper; return this; }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }
}
