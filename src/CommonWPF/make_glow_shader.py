#!/usr/bin/env python3
"""Writes GlowEffect.ps, the ps_2_0 bytecode of GlowEffect.fx, token by token.

No shader compiler runs on the build machines, so the instructions below are the assembly of
GlowEffect.fx written out by hand; run this script again after changing them.
"""
import os
import struct

R0, R1, R2, R3, T0, S0, C0, C1, C2, OC0 = (0, 0), (0, 1), (0, 2), (0, 3), (3, 0), (10, 0), (2, 0), (2, 1), (2, 2), (8, 0)
XYZW, X, Y, W = 0xF, 0x1, 0x2, 0x8          # write masks
IDENTITY, XXXX, YYYY, ZZZZ, WWWW = 0xE4, 0x00, 0x55, 0xAA, 0xFF     # source swizzles
SATURATE = 1 << 20                          # result modifier _sat
NEGATE = 1 << 24                            # source modifier -


def register(reg):
    kind, number = reg
    return 0x80000000 | ((kind & 7) << 28) | ((kind >> 3) << 11) | number


def dst(reg, mask, modifier=0):
    return register(reg) | (mask << 16) | modifier


def src(reg, swizzle=IDENTITY, modifier=0):
    return register(reg) | (swizzle << 16) | modifier


def instruction(opcode, *params):
    return [opcode | (len(params) << 24)] + list(params)


def floats(*values):
    return list(struct.unpack("<%dI" % len(values), struct.pack("<%df" % len(values), *values)))


DCL, TEXLD, POW, MUL, MOV, MAD, ADD, ABS, DEF = 0x1F, 0x42, 0x20, 0x05, 0x01, 0x04, 0x02, 0x23, 0x51
tokens = [0xFFFF0200]                                              # ps_2_0
tokens += instruction(DEF, dst(C2, XYZW), *floats(2, -1, 1, 0))    # def c2, 2, -1, 1, 0
tokens += instruction(DCL, 0x80000000, dst(T0, X | Y))             # dcl t0.xy
tokens += instruction(DCL, 0x90000000, dst(S0, XYZW))              # dcl_2d s0
tokens += instruction(TEXLD, dst(R0, XYZW), src(T0), src(S0))      # texld r0, t0, s0: the input
tokens += instruction(MAD, dst(R1, X | Y), src(T0), src(C2, XXXX), src(C2, YYYY))
                                                                   # mad r1.xy, t0, c2.x, c2.y: x, y = uv * 2 - 1
tokens += instruction(ABS, dst(R1, X | Y), src(R1))                # abs r1.xy, r1: |x|, |y|
tokens += instruction(POW, dst(R2, X), src(R1, XXXX), src(C1, XXXX))  # pow r2.x, r1.x, c1.x: |x|^AspectXPower
tokens += instruction(POW, dst(R2, Y), src(R1, YYYY), src(C1, XXXX))  # pow r2.y, r1.y, c1.x: |y|^AspectXPower
tokens += instruction(ADD, dst(R2, X), src(R2, XXXX), src(R2, YYYY))  # add r2.x, r2.x, r2.y: their sum
tokens += instruction(ADD, dst(R2, X, SATURATE), src(R2, XXXX, NEGATE), src(C2, ZZZZ))
                                                                   # add_sat r2.x, -r2.x, c2.z: glow = saturate(1 - sum)
tokens += instruction(MUL, dst(R2, XYZW), src(R2, XXXX), src(C0))  # mul r2, r2.x, c0: GlowColor * glow
tokens += instruction(ADD, dst(R3, X), src(R0, WWWW, NEGATE), src(C2, ZZZZ))
                                                                   # add r3.x, -r0.w, c2.z: 1 - input alpha
tokens += instruction(MAD, dst(R0, XYZW), src(R2), src(R3, XXXX), src(R0))
                                                                   # mad r0, r2, r3.x, r0: the input over the glow
tokens += instruction(MOV, dst(OC0, XYZW), src(R0))                # mov oC0, r0
tokens += [0x0000FFFF]                                             # end

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "GlowEffect.ps"), "wb") as out:
    out.write(struct.pack("<%dI" % len(tokens), *tokens))
