using System;

namespace Ecommerce.Classes
{
    public static class Maps
    {
        /// <summary>
        /// Raio, em km, da busca de centros de distribuição ao redor de um ponto.
        /// </summary>
        public const double RaioBuscaKm = 50;

        public class Ponto
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        public class AreaLimitada
        {
            public Ponto PontoMin { get; set; }
            public Ponto PontoMax { get; set; }
        }

        /// <summary>
        /// Retângulo de latitude/longitude que contém o círculo de RaioBuscaKm ao redor do ponto.
        /// </summary>
        public static AreaLimitada DefinirAreaLimitada(Ponto ponto, double raioKm = RaioBuscaKm)
        {
            double deltaLat = raioKm / 111.32;
            double deltaLon = raioKm / (111.32 * Math.Max(Math.Cos(ponto.Latitude * Math.PI / 180), 0.01));
            return new AreaLimitada
            {
                PontoMin = new Ponto { Latitude = ponto.Latitude - deltaLat, Longitude = ponto.Longitude - deltaLon },
                PontoMax = new Ponto { Latitude = ponto.Latitude + deltaLat, Longitude = ponto.Longitude + deltaLon }
            };
        }
    }
}
