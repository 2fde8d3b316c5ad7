using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace PhotoLib
{
    /// <summary>
    /// An effect that the photo view offers: its Name, kept in Photo.CurrentEffect, and the
    /// WPF Effect to set on the image (null for none).
    /// </summary>
    public abstract class PhotoEffect
    {
        protected PhotoEffect(string name, Effect effect)
        {
            Name = name;
            Effect = effect;
        }

        public string Name { get; private set; }

        public Effect Effect { get; private set; }
    }

    public class EffectNone : PhotoEffect
    {
        public EffectNone() : base("None", null)
        {
        }
    }

    public class EffectBlackAndWhite : PhotoEffect
    {
        /// <summary>
        /// ps_2_0: the luminance of the colour into red, green and blue, alpha kept.
        /// </summary>
        private static readonly uint[] Tokens =
        {
            0xFFFF0200,                                                 // ps_2_0
            0x05000051, 0xA00F0000, 0x3E991687, 0x3F1645A2, 0x3DE978D5, 0x00000000, // def c0, 0.299, 0.587, 0.114, 0
            0x0200001F, 0x80000000, 0xB0030000,                         // dcl t0.xy
            0x0200001F, 0x90000000, 0xA00F0800,                         // dcl_2d s0
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,             // texld r0, t0, s0
            0x03000008, 0x80070000, 0x80E40000, 0xA0E40000,             // dp3 r0.xyz, r0, c0
            0x02000001, 0x800F0800, 0x80E40000,                         // mov oC0, r0
            0x0000FFFF                                                  // end
        };

        public EffectBlackAndWhite() : base("BlackAndWhite", new TokenShaderEffect(Tokens))
        {
        }
    }

    public class EffectSepia : PhotoEffect
    {
        /// <summary>
        /// ps_2_0: the luminance of the colour times a warm tint, alpha kept.
        /// </summary>
        private static readonly uint[] Tokens =
        {
            0xFFFF0200,                                                 // ps_2_0
            0x05000051, 0xA00F0000, 0x3E991687, 0x3F1645A2, 0x3DE978D5, 0x00000000, // def c0, 0.299, 0.587, 0.114, 0
            0x05000051, 0xA00F0001, 0x3F800000, 0x3F570A3D, 0x3F1EB852, 0x3F800000, // def c1, 1, 0.84, 0.62, 1
            0x0200001F, 0x80000000, 0xB0030000,                         // dcl t0.xy
            0x0200001F, 0x90000000, 0xA00F0800,                         // dcl_2d s0
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,             // texld r0, t0, s0
            0x03000008, 0x80070000, 0x80E40000, 0xA0E40000,             // dp3 r0.xyz, r0, c0
            0x03000005, 0x80070000, 0x80E40000, 0xA0E40001,             // mul r0.xyz, r0, c1
            0x02000001, 0x800F0800, 0x80E40000,                         // mov oC0, r0
            0x0000FFFF                                                  // end
        };

        public EffectSepia() : base("Sepia", new TokenShaderEffect(Tokens))
        {
        }
    }

    /// <summary>
    /// A pixel shader given as its Direct3D 9 token stream, over the image on sampler s0.
    /// </summary>
    public class TokenShaderEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(TokenShaderEffect), 0);

        public TokenShaderEffect(uint[] tokens)
        {
            byte[] bytes = new byte[tokens.Length * sizeof(uint)];
            Buffer.BlockCopy(tokens, 0, bytes, 0, bytes.Length);
            PixelShader = new PixelShader();
            PixelShader.SetStreamSource(new MemoryStream(bytes));
            UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
    }
}
