using System;
using System.Collections.Generic;
using ModelFramework;

namespace Example
{
    /// <summary>
    /// Builds a constants data reference from inline JSON configuration and makes a multinomial
    /// logit mode choice whose values come from it.
    /// </summary>
    public static class Program
    {
        private const string Configuration =
            "[{ \"name\": \"trip\", \"type\": \"constants\", \"columns\": [\"distance\", \"cost\"], \"values\": [4.0, 2.5] }]";

        public static void Main()
        {
            var serializer = new JsonSerializer();
            var factory = new DataReferenceFactory(null, new Utils.Utils(), serializer);
            var dataReferences = new Dictionary<string, IDataReference>();
            foreach (var entry in serializer.Deserialize<List<Dictionary<string, object>>>(Configuration))
            {
                var dataReference = factory.CreateDataReference(entry);
                dataReferences[dataReference.Name] = dataReference;
            }
            factory.InitializeDataReferences(dataReferences);

            var trip = (double[])dataReferences["trip"].AllData[0];
            var flag = new RecalculationFlag();
            var none = new double[0];
            var alternatives = new IAlternative[]
            {
                new Alternative("walk", 1.0, trip, none, new[] { -0.8, 0.0 }, none, flag),
                new Alternative("bus", 0.0, trip, none, new[] { -0.2, -0.3 }, none, flag),
                new Alternative("car", 0.5, trip, none, new[] { -0.1, -0.5 }, none, flag),
            };

            var logit = new MultinomialLogit(new MonteCarlo(new ReproducibleRandom(2026)));
            var chosen = logit.Choose(alternatives, 1);
            // The owner of the shared flag clears it once every alternative has been computed.
            flag.Clear();

            Console.WriteLine("Chosen: {0}", chosen.IntrinsicValue);
            Console.Write(logit.DumpUtilityValuesAfterChoose(alternatives));
        }
    }
}
