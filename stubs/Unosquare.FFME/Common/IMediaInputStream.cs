// Part of the FFME stand-in: what MediaElement.Open reads of a media source.
using System;

namespace Unosquare.FFME.Common
{
    public interface IMediaInputStream
    {
        Uri StreamUri { get; }
    }
}
