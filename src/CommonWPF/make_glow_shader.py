#!/usr/bin/env python3
"""Writes GlowEffect.ps, the ps_2_0 bytecode of GlowEffect.fx, token by token.

No shader compiler runs on the build machines, so the instructions below are the assembly of
GlowEffect.fx written out by hand; run this script again after changing them.
"""
import os
import struct

R0, R1, T0, S0, C0, C1, OC0 = (0, 0), (0, 1), (3, 0), (10, 0), (2, 0), (2, 1), (8, 0)
XYZW, X, Y, W = 0xF, 0x1, 0x2, 0x8          # write masks
IDENTITY, XXXX, WWWW = 0xE4, 0x00, 0xFF     # source swizzles


def register(reg):
    kind, number = reg
    return 0x80000000 | ((kind & 7) << 28) | ((kind >> 3) << 11) | number


def dst(reg, mask):
    return register(reg) | (mask << 16)


def src(reg, swizzle=IDENTITY):
    return register(reg) | (swizzle << 16)


def instruction(opcode, *params):
    return [opcode | (len(params) << 24)] + list(params)


DCL, TEXLD, POW, MUL, MOV = 0x1F, 0x42, 0x20, 0x05, 0x01
tokens = [0xFFFF0200]                                              # ps_2_0
tokens += instruction(DCL, 0x80000000, dst(T0, X | Y))             # dcl t0.xy
tokens += instruction(DCL, 0x90000000, dst(S0, XYZW))              # dcl_2d s0
tokens += instruction(TEXLD, dst(R0, XYZW), src(T0), src(S0))      # texld r0, t0, s0
tokens += instruction(POW, dst(R1, X), src(R0, WWWW), src(C1, XXXX))  # pow r1.x, r0.w, c1.x
tokens += instruction(MUL, dst(R0, XYZW), src(R1, XXXX), src(C0))  # mul r0, r1.x, c0
tokens += instruction(MOV, dst(OC0, XYZW), src(R0))                # mov oC0, r0
tokens += [0x0000FFFF]                                             # end

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "GlowEffect.ps"), "wb") as out:
    out.write(struct.pack("<%dI" % len(tokens), *tokens))
