// Stand-in for the host's extension methods on the container, the maths types and colours.
using System;
using System.Globalization;
using Prism.Ioc;
using Sylano.Math3D;
using Sylano.VSN.Infra.Packeting;

namespace Sylano.VSN.Infra.ClassExtensions
{
    public static class Extensions
    {
        public static void RegisterNamedSingleton<TFrom, TTo>(this IContainerRegistry registry, string name) where TTo : TFrom
        {
            registry.RegisterSingleton(typeof(TFrom), typeof(TTo), name);
        }

        public static rawVector2 ToRaw(this Vector2 v) => new rawVector2 { x = v.X, y = v.Y };
        public static rawVector3 ToRaw(this Vector3 v) => new rawVector3 { x = v.X, y = v.Y, z = v.Z };
        public static Vector2 ToVector2(this rawVector2 v) => new Vector2(v.x, v.y);
        public static Vector3 ToVector3(this rawVector3 v) => new Vector3(v.x, v.y, v.z);

        /// <summary>"#RRGGBB" from components in 0..1.</summary>
        public static string ToHexStringColor(this Vector3 color)
        {
            int Byte(float c) => (int)Math.Round(Math.Max(0, Math.Min(1, c)) * 255);
            return $"#{Byte(color.X):X2}{Byte(color.Y):X2}{Byte(color.Z):X2}";
        }

        /// <summary>Components in 0..1 from "#RRGGBB".</summary>
        public static Vector3 FromHexStringColor(this string color)
        {
            float Component(int at) => int.Parse(color.Substring(at, 2), NumberStyles.HexNumber) / 255f;
            return new Vector3(Component(1), Component(3), Component(5));
        }
    }
}
